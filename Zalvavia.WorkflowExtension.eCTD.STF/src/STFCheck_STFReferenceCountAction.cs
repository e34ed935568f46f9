/*
 * Reports values that occur more than once among the nodes an XPath selects in an index XML file.
 * The file name may be a backbone key, which the backbone manager resolves to a file. The document
 * and its namespace manager are then loaded, and the shared STF helper may narrow the XPath. Each
 * selected node's text, or its xlink:href once the XPath is narrowed, is compared with the values
 * seen so far.
 */
using System.Xml;
using System.Xml.XPath;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.eCTD.STF;

public class STFCheck_STFReferenceCountAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly IBackboneManager _backboneManager;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>()
    {
        "xml_file",
        "xpath",
        "parse_dtd"
    };

    public STFCheck_STFReferenceCountAction(IWorkflowEngine engine, IBackboneManager backboneManager)
    {
        _engine = engine;
        _backboneManager = backboneManager;
    }

    public string Id => ActionIds.STFCheck_STFReferenceCount.ToString();

    public string Category => "eCTD";

    public string Subject => "STF Analysis";

    public string Name => "STF must not be referenced more than once";

    public string LicenseKey => "eCTD";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var xmlFilename = parameters.GetParameterResolved("xml_file");
        var xpath = parameters.GetParameterResolved("xpath");
        var parseDtd = _engine.BoolFromString(parameters.GetParameterResolved("parse_dtd"));

        // An empty result ends the action here without a finding of its own.
        xmlFilename = _backboneManager.GetIndexFileFromBackboneKeyOrFile(action, xmlFilename, true);

        if (string.IsNullOrEmpty(xmlFilename))
            return;

        var xmlDoc = _engine.GetXmlDocument(xmlFilename, parseDtd);
        var nsMan = _engine.GetXmlNameSpaceManager(xmlFilename, parseDtd);
        // Both objects are needed, because the namespace manager resolves prefixes such as xlink
        // in the queries below.
        if (nsMan is null || xmlDoc is null)
        {
            _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rpt_cannot_load_file"), true, false, false, xmlFilename);
            return;
        }
        // alreadyRead holds each value seen at least once, and finding holds values already
        // reported, so hrefs a, b, a, a produce a single finding for a.
        var alreadyRead = new List<string>();
        var finding = new List<string>();

        var stfLeafIds = new List<string>();
        // This may rewrite xpath in place and fill stfLeafIds; both must be set before
        // SelectNodes runs.
        var stfSpecificXPath = WorkflowExtensionEctdStf.GetStfSpecificXPath(_engine, ref xpath, ref stfLeafIds);
            
        var nodes = xmlDoc.SelectNodes(xpath, nsMan);

        foreach (var node in nodes!.Cast<XmlNode>())
        {
            var referenceNode = node;

            // In the None case the selected node itself is compared; otherwise nodes the helper
            // rejects are skipped, and the comparison uses the node's xlink:href attribute
            // instead.
            if (stfSpecificXPath != (int)WorkflowExtensionEctdStf.StfCheckFor.None)
            {
                if (WorkflowExtensionEctdStf.ShouldSkipStf(stfSpecificXPath, stfLeafIds, referenceNode))
                    continue;

                referenceNode = referenceNode.SelectSingleNode("@xlink:href", nsMan);
                // Leaves without an href are ignored rather than counted as duplicates of one
                // another.
                if (referenceNode == null) continue;
            }
                
            // The comparison is exact on InnerText, so two differently spelled relative paths to
            // the same file count as distinct values.
            if (alreadyRead.Contains(referenceNode.InnerText)) 
            {
                if (!finding.Contains(referenceNode.InnerText))
                {
                    _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_txt_rpt_issues_found"), false, false, false, referenceNode.InnerText);
                    finding.Add(referenceNode.InnerText);
                }
            }
            else
            {
                alreadyRead.Add(referenceNode.InnerText);
            }
        }
    }
}
