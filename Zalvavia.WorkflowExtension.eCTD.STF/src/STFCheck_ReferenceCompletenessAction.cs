/*
 * Checks that each index leaf picked by the configured XPath is referenced by at least one
 * selected STF backbone of the current sequence. Execute first gathers leaf IDs from the
 * references of every selected, loadable backbone. It then walks the index nodes, optionally
 * narrowed by the STF-specific ID list, and adds a finding for each leaf whose ID never appeared.
 * A missing backbone list or an index that cannot be loaded stops the run with an error finding,
 * while an index file that resolves to empty ends it with no finding.
 */
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System.Xml;
using System.Xml.XPath;

namespace Zalvavia.Workflow.Extension.eCTD.STF;

public class STFCheck_ReferenceCompletenessAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly IBackboneManager _backboneManager;
    private readonly ILogger<STFCheck_ReferenceCompletenessAction> _logger;

    /// <summary>
    /// Names read through GetParameterResolved in Execute.
    /// </summary>
    public IEnumerable<string> Parameters { get; } = new HashSet<string> {
            "index_file", "backbones", "xpath_stf_leaf", "parse_dtd"
        };

    public STFCheck_ReferenceCompletenessAction(IWorkflowEngine engine, IBackboneManager backboneManager, ILogger<STFCheck_ReferenceCompletenessAction> logger)
    {
        _engine = engine;
        _backboneManager = backboneManager;
        _logger = logger;
    }

    public string Id => ActionIds.STFCheck_ReferenceCompleteness.ToString();
    public string Category => "eCTD";
    public string Subject => "STF Analysis";
    public string Name => "STF completeness";
    public string LicenseKey => "eCTD";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var indexFile = parameters.GetParameterResolved("index_file");
        var backboneKeys = parameters.GetParameterResolved("backbones");
        var xpathForSTF = parameters.GetParameterResolved("xpath_stf_leaf");
        var parseDtd = _engine.BoolFromString(parameters.GetParameterResolved("parse_dtd"));

        // An empty result ends the action without any finding of its own.
        indexFile = _backboneManager.GetIndexFileFromBackboneKeyOrFile(action, indexFile, true);
        if (string.IsNullOrEmpty(indexFile))
        {
            return;
        }

        // The backbones come from a shared engine variable filled by an earlier step. Without them
        // there is nothing to compare, so the run stops with an error finding.
        var backbonesFound = _engine.GetVariable<List<IdentifiedBackbone>>(VariableNames.R_BACKBONES_FOUND);
        var leafIds = new List<string>();

        if (backbonesFound == null)
        {
            _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rule_error_processing"), true, false, false, _engine.Localization.AddWrapper("i18n_rpt_no_backbones_found"));
            return;
        }

        int progCount = 0;
        foreach (var backbone in backbonesFound)
        {
            if (!backbone.IsBackboneSelectedAndInCurrentSequence(backboneKeys))
            {
                continue;
            }

            // Current counts only selected backbones, while Total is the count of all found
            // backbones, so the bar may stop short of Total.
            _engine.SetProgressText(action, new Progress { Message = backbone.FileName, Current = progCount++, Total = backbonesFound.Count });

            var xmlDoc = _engine.GetXmlDocument(backbone.FileName, parseDtd);
            var xmlNm = _engine.GetXmlNameSpaceManager(backbone.FileName, parseDtd);
            if (xmlNm == null)
            {
                _logger.LogError("Could not load xml file {0}", backbone.FileName);
                continue;
            }

            // STF 2.0 backbones carry the leaf reference in a property element named leaf-id.
            // Other backbones carry it in the xlink:href of doc-content.
            string xpath = "//doc-content/@xlink:href";
            if (backbone.Id.Equals("stf_2.0"))
            {
                xpath = "//doc-content/property[@name='leaf-id']";
            }

            foreach (XmlNode node in xmlDoc!.SelectNodes(xpath, xmlNm)!)
            {
                // Everything after the first '#' is kept as the leaf ID, so "study/target.xml#L12"
                // gives "L12". With no '#', IndexOf returns -1, the slice starts at 0 and the
                // whole text is kept.
                leafIds.Add(node.InnerText[(node.InnerText.IndexOf('#') + 1)..]);
            }
        }

        var indexDoc = _engine.GetXPathNavigator(indexFile, parseDtd);
        var indexNm = _engine.GetXmlNameSpaceManager(indexFile, parseDtd);
        var stfLeafIds = new List<string>();
        // This call can rewrite xpathForSTF and fill stfLeafIds. The returned mode (None, Process
        // or Skip) decides below whether that list restricts or excludes leaves.
        int stfSpecificXPath = WorkflowExtensionEctdStf.GetStfSpecificXPath(_engine, ref xpathForSTF, ref stfLeafIds);
        var nodeIt = indexDoc?.Select(xpathForSTF, indexNm);
        if (indexNm == null || indexDoc == null)
        {
            _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rpt_cannot_load_index_file"), true, false, false, indexFile);
            return;
        }

        progCount = 0;
        while (nodeIt!.MoveNext())
        {
            var leaf = nodeIt.Current;
            // Process keeps only leaves whose ID is in stfLeafIds, and Skip drops those whose ID
            // is in it. With None each selected node is used as is, and its own ID attribute is
            // read.
            if (stfSpecificXPath != (int)WorkflowExtensionEctdStf.StfCheckFor.None)
            {
                // When the XPath lands on an attribute or child of a leaf, its parent leaf
                // supplies the ID used for filtering and for the reference check below.
                if (!nodeIt.Current!.Name.Equals("leaf"))
                {
                    leaf = nodeIt.Current.SelectSingleNode("..");
                }
                if ((stfSpecificXPath == (int)WorkflowExtensionEctdStf.StfCheckFor.Process && !stfLeafIds.Contains(leaf!.SelectSingleNode("@ID")!.Value)) || (stfSpecificXPath == (int)WorkflowExtensionEctdStf.StfCheckFor.Skip && stfLeafIds.Contains(leaf!.SelectSingleNode("@ID")!.Value)))
                {
                    continue;
                }
            }
            _engine.SetProgressText(action, new Progress { Message = leaf!.GetAttribute("ID", ""), Current = progCount++, Total = nodeIt.Count });
            // A leaf is reported when no backbone reference carried its ID. The finding text is
            // the leaf's href followed by its ID in brackets.
            if (!leafIds.Contains(leaf!.GetAttribute("ID", "")))
            {
                _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_txt_rpt_issues_found"), false, false, false, leaf!.GetAttribute("href", "http://www.w3c.org/1999/xlink") + " [" + leaf!.GetAttribute("ID", "") + "]");
            }
        }
    }
}
