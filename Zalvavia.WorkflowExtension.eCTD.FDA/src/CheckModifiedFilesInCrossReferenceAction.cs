/*
 * Checks cross-application references in an eCTD index file. It loads the XML named by xml_file or
 * by a backbone key, and visits every leaf whose operation is not 'new'. Each modified-file value
 * is split at '#' and its path part is resolved against the index file's folder. Targets inside
 * the r_app_path context folder are skipped, and index.xml targets are redirected to the
 * us-regional.xml beside them. The referenced regional file is then loaded, and a finding is
 * reported if it is not grouped or does not list current_app_number.
 */
using System.Xml;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.eCTD.FDA;

public class CheckModifiedFilesInCrossReferenceAction(
    IWorkflowEngine engine,
    IBackboneManager backboneManager,
    ILogger<CheckModifiedFilesInCrossReferenceAction> logger)
    : IWorkflowExtensionAction
{
    public string Id => ActionIds.CheckModifiedFilesInCrossReference.ToString();
    public string Category => "eCTD";
    public string Subject => "FDA";
    public string Name => "Check modified files in cross-reference scenario (Rule 1154)";
    /// <summary>
    /// These are the three names Execute reads; the set only declares them to the engine.
    /// </summary>
    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "xml_file", "current_app_number", "parse_dtd"
    };

    public string LicenseKey => "US_eCTD";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var fileInputName = parameters.GetParameterResolved("xml_file", false, string.Empty);
        var appNumber = parameters.GetParameterResolved("current_app_number", false, string.Empty);
        // An empty resolved value also falls back to "true", so DTD parsing is on unless the
        // parameter turns it off.
        var parseDtd = parameters.GetParameterResolved("parse_dtd", false, "true");
        if (string.IsNullOrEmpty(parseDtd))
        {
            parseDtd = "true";
        }

        var boolParseDTD = engine.BoolFromString(parseDtd);

        // An empty result means nothing resolved, so the action ends without logging or reporting.
        fileInputName = backboneManager.GetIndexFileFromBackboneKeyOrFile(action, fileInputName, true);
        if (string.IsNullOrEmpty(fileInputName))
        {
            return;
        }

        var doc = engine.GetXmlDocument(fileInputName, boolParseDTD);
        var nsmgr = engine.GetXmlNameSpaceManager(fileInputName, boolParseDTD);
        if (nsmgr == null || doc == null)
        {
            logger.LogError("Could not load file {0}", fileInputName);
            return;
        }

        // Keeps the folder with its trailing separator, e.g. "a/b/index.xml" gives "a/b/". With no
        // separator, LastIndexOf gives -1, so the result is empty.
        var sCurrentPath = fileInputName[..(fileInputName.LastIndexOf(Path.DirectorySeparatorChar) + 1)];

        // Under XPath 1.0, a leaf with no operation attribute fails the != test, so only leaves
        // with an explicit non-new operation are visited.
        var nodeList = doc.SelectNodes("//leaf[@operation!='new']", nsmgr);
        foreach (XmlNode ctdNode in nodeList)
        {
            var sModifiedFile = ctdNode.SelectSingleNode("@modified-file").ValueFromNode(null);
            if (string.IsNullOrEmpty(sModifiedFile))
            {
                continue;
            }

            // Taken before the split checks; it is the location text attached to every finding for
            // this leaf.
            var descr = ctdNode.GetLeafDescriptionModifiedFile(nsmgr);

            // A pos of -1 (no '#') or 0 (value begins with '#') skips the leaf, so a same-document
            // reference like "#id" is never checked.
            var pos = sModifiedFile.IndexOf('#');
            if (pos <= 0)
            {
                continue;
            }

            // For "../0000/index.xml#node-1" the path is "../0000/index.xml" and the reference is
            // "node-1". The reference is empty only when '#' is the last character.
            var sPrevAppPath = sModifiedFile[..pos];
            var refString = sModifiedFile[(pos + 1)..];
            if (sPrevAppPath.Length <= 0 || refString.Length <= 0)
            {
                continue;
            }

            sPrevAppPath = backboneManager.BuildFullPath(sCurrentPath, sPrevAppPath);
            // References that IsFileInContextFolder places under r_app_path are left alone, so
            // only links to other applications reach the checks below.
            if (backboneManager.IsFileInContextFolder(sPrevAppPath, engine.GetVariable<string>("r_app_path")))
            {
                continue;
            }

            // The match is a substring test, so "x/0000/index.xml" becomes
            // "x/0000/m1/us/us-regional.xml", where application numbers are read.
            if (!string.IsNullOrEmpty(sPrevAppPath) && sPrevAppPath.Contains("index.xml"))
            {
                sPrevAppPath = Path.GetDirectoryName(sPrevAppPath);
                sPrevAppPath = Path.Combine(sPrevAppPath, "m1", "us", "us-regional.xml");
            }

            if (!backboneManager.FileExists(sPrevAppPath))
            {
                continue;
            }

            // If either the document or its namespace manager is null, the leaf is passed over
            // with no finding.
            var (xmlDocument, nsmgrPrevious) = WorkflowExtensionEctdFda.TryGetXmlDocumentAndNamespace(engine, sPrevAppPath);
            if (xmlDocument != null && nsmgrPrevious != null)
            {
                var nodeListGrouped = xmlDocument.SelectNodes("//application", nsmgrPrevious);
                // More than one application element marks the referenced submission as grouped.
                if (nodeListGrouped.Count > 1)
                {
                    var applicationAlreadyThere = false;
                    foreach (XmlNode application in nodeListGrouped)
                    {
                        // This is an ordinal string comparison. A missing application-number
                        // yields null and never matches, and the loop keeps going after a match.
                        if (appNumber.Equals(application.SelectSingleNode("application-information/application-number")
                                ?.InnerText))
                        {
                            applicationAlreadyThere = true;
                        }
                    }

                    if (!applicationAlreadyThere)
                    {
                        engine.Reporting.AddFinding(action, null, null,
                            "Modified file specified was not submitted to this application", false,
                            false, false, descr);
                    }
                }
                else
                {
                    // Reached with zero or one application element, so a regional file with no
                    // application element is also reported here.
                    engine.Reporting.AddFinding(action, null, null,
                        "The referenced submission was not a grouped submission", false,
                        false, false, descr);
                }
            }
        }
    }
}
