/*
 * Compares the title of each STF leaf in an index file with the title inside the STF XML file the
 * leaf points to. The index file is resolved from a backbone key or file and loaded with its
 * namespace manager, and the shared STF helper may narrow the XPath. For each selected leaf, the
 * xlink:href is resolved against the index file's directory and the target is loaded. Its
 * study-identifier or document-identifier title is then compared with the leaf's title child.
 * Mismatches become findings, while files that fail to load are only logged.
 */
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System.Xml;

namespace Zalvavia.Workflow.Extension.eCTD.STF;

public class STFCheck_TitleMatchAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly IBackboneManager _backboneManager;
    private readonly ILogger<STFCheck_TitleMatchAction> _logger;

    public STFCheck_TitleMatchAction(IWorkflowEngine engine, IBackboneManager backboneManager,
        ILogger<STFCheck_TitleMatchAction> logger)
    {
        _engine = engine;
        _backboneManager = backboneManager;
        _logger = logger;
    }

    public IEnumerable<string> Parameters { get; } = new HashSet<string>()
    {
        "xml_file",
        "xpath",
        "parse_dtd"
    };

    public string Id => ActionIds.STFCheck_TitleMatch.ToString();

    public string Category => "eCTD";

    public string Subject => "STF Analysis";

    public string Name => "STF XML title and leaf element title should match";

    public string LicenseKey => "eCTD";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var xmlFilename = parameters.GetParameterResolved("xml_file");
        var xpath = parameters.GetParameterResolved("xpath");
        var parseDtd = _engine.BoolFromString(parameters.GetParameterResolved("parse_dtd"));

        xmlFilename = _backboneManager.GetIndexFileFromBackboneKeyOrFile(action, xmlFilename, true);

        if (string.IsNullOrEmpty(xmlFilename))
            return;
            
        var xmlDoc = _engine.GetXmlDocument(xmlFilename, parseDtd);
        var nsMan = _engine.GetXmlNameSpaceManager(xmlFilename, parseDtd);
        // A load failure here is only logged and produces no finding, whereas the reference-count
        // action reports the same failure as a finding.
        if (nsMan is null || xmlDoc is null)
        {
            _logger.LogError(@"Could not load xml file {0}", xmlFilename);
            return;
        }

        var stfLeafIds = new List<string>();
        var stfSpecificXPath = WorkflowExtensionEctdStf.GetStfSpecificXPath(_engine, ref xpath, ref stfLeafIds);

        var nodes = xmlDoc.SelectNodes(xpath, nsMan);

        foreach (var parentNode in nodes!.Cast<XmlNode>())
        {
            // Here the skip test runs for every node, whatever value the helper returned for the
            // XPath.
            if (WorkflowExtensionEctdStf.ShouldSkipStf(stfSpecificXPath, stfLeafIds, parentNode))
                continue;

            // A leaf without an href cannot be followed and is skipped.
            var leafHref = XmlHelper.ValueFromNode(parentNode.SelectSingleNode("@xlink:href", nsMan), "");
                
            if (string.IsNullOrEmpty(leafHref))
                continue;

            // The href is relative to the index file's folder; an empty result means no path could
            // be built, and the leaf is skipped without a finding.
            var leafHrefFullPath = _backboneManager.BuildFullPath(new FileInfo(xmlFilename).DirectoryName!, leafHref, true);

            if (string.IsNullOrEmpty(leafHrefFullPath)) 
                continue;
            var doc = _engine.GetXmlDocument(leafHrefFullPath, parseDtd);
            var mng = _engine.GetXmlNameSpaceManager(leafHrefFullPath, parseDtd);
            if (mng is null || doc is null)
            {
                _logger.LogError(@"Could not load xml file {0}", leafHrefFullPath);
                continue;
            }

            // The union returns the first title in document order under either element, so a file
            // with both uses whichever comes first; if neither element exists, the title is empty.
            var studyIdentifierTitle = XmlHelper.ValueFromNode(doc.SelectSingleNode("//study-identifier/title|//document-identifier/title", mng), "");
            var leafTitle = XmlHelper.ValueFromNode(parentNode.SelectSingleNode("title"), "");

            // string.Equals is ordinal and case-sensitive, so any difference in case or whitespace
            // is a mismatch, while two missing titles compare equal and pass.
            if (!studyIdentifierTitle.Equals(leafTitle))
            {
                // The finding text reads like "leaf01: [Study A] / [Study B]", with "?" in place
                // of the ID when the leaf has no ID attribute.
                var leafId = XmlHelper.ValueFromNode(parentNode.SelectSingleNode("@ID"), "?");

                _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_txt_rpt_stf_study_title_mismatch"),
                    false, false, false, $"{leafId}: [{studyIdentifierTitle}] / [{leafTitle}]");
            }
        }


    }
}
