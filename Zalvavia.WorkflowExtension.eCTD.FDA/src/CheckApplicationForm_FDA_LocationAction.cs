/*
 * Reports application form PDFs that sit under the wrong eCTD section. The input index file is
 * resolved through the backbone manager. For each comma-separated form id, leaf elements whose
 * xlink:href contains that id are found. A finding is added when the href ends in a PDF named
 * after the id but the leaf's parent element name does not contain "fda-form-" plus the id.
 */
using System.Text.RegularExpressions;
using System.Xml;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.eCTD.FDA;

public class CheckApplicationForm_FDA_LocationAction(
    IWorkflowEngine engine,
    IBackboneManager backboneManager,
    ILogger<CheckApplicationForm_FDA_LocationAction> logger)
    : IWorkflowExtensionAction
{
    public string Id => ActionIds.CheckApplicationForm_FDA_Location.ToString();
    public string Category => "eCTD";
    public string Subject => "FDA";
    public string Name => "Application Forms Location";
    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "xml_file", "app_forms", "parse_dtd"
    };

    public string LicenseKey => "US_eCTD";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var fileInputName = parameters.GetParameterResolved("xml_file", false, string.Empty);
        // An empty value yields one empty id. That id matches every leaf with an href, and the
        // pattern then accepts any href ending in ".pdf".
        var strApplicationForms = parameters.GetParameterResolved("app_forms", false, string.Empty).Split(',');
        var parseDtd = parameters.GetParameterResolved("parse_dtd", false, "true");
        if (string.IsNullOrEmpty(parseDtd))
        {
            // DTD parsing stays on unless turned off explicitly, even when the parameter is
            // present but empty.
            parseDtd = "true";
        }

        var boolParseDTD = engine.BoolFromString(parseDtd);

        fileInputName = backboneManager.GetIndexFileFromBackboneKeyOrFile(action, fileInputName, true);
        if (string.IsNullOrEmpty(fileInputName))
        {
            // An unresolved input ends the action without adding any finding.
            return;
        }

        var doc = engine.GetXmlDocument(fileInputName, boolParseDTD);
        var nsmgr = engine.GetXmlNameSpaceManager(fileInputName, boolParseDTD);
        if (nsmgr == null || doc == null)
        {
            logger.LogError("Could not load file {0}", fileInputName);
            return;
        }

        foreach (var strApplicationForm in strApplicationForms)
        {
            // The id is inserted into the XPath as written, and this step only filters by
            // substring.
            var nodeList = doc.SelectNodes("//leaf[contains(@xlink:href,'" + strApplicationForm + "')]",
                nsmgr);
            foreach (XmlNode node in nodeList)
            {
                // For the id "form1", "a/form1.pdf" and "a/form1-v2.pdf" match, but
                // "form1/cover.pdf" does not, because no '/' may follow the id.
                var patternSubmit = new Regex(strApplicationForm + "[^/]*\\.pdf$");
                if (patternSubmit.IsMatch(node.Attributes["xlink:href"].Value)
                    &&
                    !node.ParentNode.LocalName.Contains("fda-form-" + strApplicationForm)
                   )
                {
                    // The finding text names the misplaced leaf's parent element, then gives its
                    // href.
                    engine.Reporting.AddFinding(action, null, null, fileInputName,
                        false, false, false,
                        "[" + node.ParentNode.LocalName + "] " + node.Attributes["xlink:href"].Value);
                }
            }
        }
    }
}
