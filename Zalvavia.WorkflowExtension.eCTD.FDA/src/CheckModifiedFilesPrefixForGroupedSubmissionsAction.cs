/*
 * Checks that cross-application links from an eCTD index file point into a folder named after the
 * right application. It reads the modified-file values of non-new leaves and resolves their
 * targets the same way as the cross-reference check. The folder name is derived from the path the
 * link points to, and its last six characters are taken as an application number. When that number
 * differs from current_app_number, the grouped regional file must contain it. The folder must then
 * equal the mapped application type prefix followed by that number. Mismatches, short folder names
 * and failures while reading the type are reported as invalid file reference syntax.
 */
using System.Xml;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.eCTD.FDA;

public class CheckModifiedFilesPrefixForGroupedSubmissionsAction(
    IWorkflowEngine engine,
    IBackboneManager backboneManager,
    ILogger<CheckModifiedFilesPrefixForGroupedSubmissionsAction> logger)
    : IWorkflowExtensionAction
{
    public string Id => ActionIds.CheckModifiedFilesPrefixForGroupedSubmissions.ToString();
    public string Category => "eCTD";
    public string Subject => "FDA";
    public string Name => "Check modified files prefix for grouped submissions (Addendum)";
    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "xml_file", "current_app_number", "parse_dtd"
    };

    public string LicenseKey => "US_eCTD";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var fileInputName = parameters.GetParameterResolved("xml_file");
        var app_number = parameters.GetParameterResolved("current_app_number");

        var parseDtd = parameters.GetParameterResolved("parse_dtd", false, "true");
        // Empty parse_dtd falls back to "true", matching the default.
        if (string.IsNullOrEmpty(parseDtd)) parseDtd = "true";
        var boolParseDTD = engine.BoolFromString(parseDtd);

        fileInputName = backboneManager.GetIndexFileFromBackboneKeyOrFile(action, fileInputName, true);
        // An unresolved input ends the action silently.
        if (string.IsNullOrEmpty(fileInputName)) return;

        var doc = engine.GetXmlDocument(fileInputName, boolParseDTD);
        var nsmgr = engine.GetXmlNameSpaceManager(fileInputName, boolParseDTD);
        if (nsmgr == null || doc == null)
        {
            logger.LogError("Could not load file {0}", fileInputName);
            return;
        }

        // Folder part including its trailing separator, or empty if the name has no separator.
        var sCurrentPath =
            fileInputName.Substring(0, fileInputName.LastIndexOf(Path.DirectorySeparatorChar) + 1);

        var nodeList = doc.SelectNodes("//leaf[@operation!='new']", nsmgr);
        foreach (XmlNode ctdNode in nodeList)
        {
            var sModifiedFile = ctdNode.SelectSingleNode("@modified-file").ValueFromNode(null);
            if (string.IsNullOrEmpty(sModifiedFile)) continue;

            var descr = ctdNode.GetLeafDescriptionModifiedFile(nsmgr);

            var pos = sModifiedFile.IndexOf('#');
            if (pos <= 0) continue;

            var sPrevAppPath = sModifiedFile.Substring(0, pos);
            // Keeps the link target before any index.xml substitution, because the application
            // folder name is derived from where the link actually points.
            var origPrevAppPath = sPrevAppPath;
            var refString = sModifiedFile.Substring(pos + 1);
            // The path part cannot be empty because pos is greater than zero; this test only
            // catches a trailing '#'.
            if (sPrevAppPath.Length <= 0 || refString.Length <= 0) continue;

            sPrevAppPath = backboneManager.BuildFullPath(sCurrentPath, sPrevAppPath);
            origPrevAppPath = backboneManager.BuildFullPath(sCurrentPath, origPrevAppPath);

            // r_app_path defaults to empty here. Targets that IsFileInContextFolder places under
            // it are skipped, so only other applications are checked.
            if (backboneManager.IsFileInContextFolder(sPrevAppPath, engine.GetVariable<string>("r_app_path", string.Empty), false))
                continue;

            if (!string.IsNullOrEmpty(sPrevAppPath) && sPrevAppPath.Contains("index.xml"))
            {
                sPrevAppPath = Path.GetDirectoryName(sPrevAppPath);
                // For example "x/nda123456/0000/index.xml" becomes
                // "x/nda123456/0000/m1/us/us-regional.xml".
                sPrevAppPath = Path.Combine(sPrevAppPath, "m1", "us", "us-regional.xml");
            }

            if (!backboneManager.FileExists(sPrevAppPath)) continue;

            var (xmlDocument, nsmgrPrevious) = WorkflowExtensionEctdFda.TryGetXmlDocumentAndNamespace(engine, sPrevAppPath);
            // An unreadable regional file skips the leaf without a finding.
            if (xmlDocument == null || nsmgrPrevious == null) continue;

            // Unlike the cross-reference check, a non-grouped target is skipped silently here.
            if (xmlDocument.SelectNodes("//application", nsmgrPrevious).Count <= 1)
                continue;

            // For ".../nda123456/0000/index.xml" the folder is ".../nda123456/0000", its parent's
            // name is "nda123456".
            var sPrevApp = Directory.GetParent(Path.GetDirectoryName(origPrevAppPath)).Name;
            if (origPrevAppPath.Contains("us-regional.xml"))
            {
                // A direct us-regional.xml link sits three levels deeper, so
                // ".../nda123456/0000/m1/us/us-regional.xml" climbs from "us" to "nda123456".
                sPrevApp = Directory
                    .GetParent(Path.GetDirectoryName(origPrevAppPath)).Parent.Parent.Name;
            }

            // Fewer than six characters cannot hold the six-character application number taken
            // below.
            if (sPrevApp.Length < 6)
            {
                engine.Reporting.AddFinding(action, null, null,
                    engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_invalid_file_ref_syntax") +
                    " - See external application folder name length", false, false, false, descr);
                continue;
            }

            // "nda123456" gives "123456". A match with current_app_number means a link within the
            // current application, which needs no further check.
            var prevApp = sPrevApp.Substring(sPrevApp.Length - 6, 6);
            if (prevApp.Equals(app_number))
                continue;

            try
            {
                // The number is matched by exact text anywhere in the previous document. If the
                // application is not listed, the leaf is skipped without a finding.
                var applicationNumberNode = xmlDocument.SelectSingleNode("//application-number[.='" + prevApp + "']");
                if (applicationNumberNode == null)
                    continue;

                // A missing application-type attribute makes this throw. The catch below logs it
                // and reports a syntax finding.
                var prevAppType = applicationNumberNode.Attributes["application-type"].Value;
                // Maps the codes fdaat1 to fdaat5 onto folder prefixes. Any other value is used
                // unchanged as the prefix.
                if (prevAppType.Equals("fdaat1")) prevAppType = "nda";
                if (prevAppType.Equals("fdaat2")) prevAppType = "anda";
                if (prevAppType.Equals("fdaat3")) prevAppType = "bla";
                if (prevAppType.Equals("fdaat4")) prevAppType = "ind";
                if (prevAppType.Equals("fdaat5")) prevAppType = "mf";

                // The comparison ignores case, so for code fdaat1 and number 123456 a folder
                // "NDA123456" passes and "bla123456" is reported.
                if (!sPrevApp.Equals(prevAppType + applicationNumberNode.InnerText, StringComparison.InvariantCultureIgnoreCase))
                {
                    engine.Reporting.AddFinding(action, null, null,
                        engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_invalid_file_ref_syntax"),
                        false, false, false,
                        "'" + prevAppType + applicationNumberNode.InnerText + "' was expected in the link to the previous file at: " + descr);
                }
            }
            catch (Exception e)
            {
                // The resolved link path is the logged message, so the log shows which link
                // failed.
                logger.LogError(e, origPrevAppPath);
                engine.Reporting.AddFinding(action, null, null,
                    engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_invalid_file_ref_syntax"), false, false,
                    false, descr);
            }
        }
    }
}
