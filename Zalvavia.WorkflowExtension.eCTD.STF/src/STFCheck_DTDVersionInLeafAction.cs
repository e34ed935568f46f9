/*
 * Compares the version written on each STF leaf in an index file with the dtd-version attribute
 * inside the STF file that the leaf references. The index file comes from
 * GetIndexFileFromBackboneKeyOrFile. WorkflowExtensionEctdStf.GetStfSpecificXPath may rewrite the
 * xpath and also returns exclusion data, which ShouldSkipStf applies to each leaf. Leaf hrefs are
 * resolved against r_sequence_path. Leaves with no href, or whose STF cannot be loaded, are
 * skipped without a finding. A finding is raised when the STF has no dtd-version, or when the
 * trailing "number.number" of the leaf version is missing or differs from it.
 */
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Common;
using System.ComponentModel;
using System;
using System.Xml;
using System.Collections.Generic;
using System.Text.RegularExpressions;

namespace Zalvavia.Workflow.Extension.eCTD.STF;

public partial class STFCheck_DTDVersionInLeafAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly IBackboneManager _backboneManager;

    public IEnumerable<string> Parameters { get; } = new HashSet<string> {
        "xml_file",
        "xpath",
        "parse_dtd"
    };

    public STFCheck_DTDVersionInLeafAction(IWorkflowEngine engine, IBackboneManager backboneManager)
    {
        _engine = engine;
        _backboneManager = backboneManager;
    }

    public string Id => ActionIds.STFCheck_DTDVersionInLeaf.ToString();
    public string Category => "eCTD";
    public string Subject => "STF Analysis";
    public string Name => "STF DTD version in leaves";

    public string LicenseKey => "eCTD"; //NOSONAR

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var xml_file = parameters.GetParameterResolved("xml_file", false);
        var xpath = parameters.GetParameterResolved("xpath", false);
        var parse_dtd = _engine.BoolFromString(parameters.GetParameterResolved("parse_dtd", false));

        xml_file = _backboneManager.GetIndexFileFromBackboneKeyOrFile(action, xml_file,true);
        // An empty result ends the check here without adding any finding of its own.
        if (string.IsNullOrEmpty(xml_file)) return;

        var xmlDocument = _engine.GetXmlDocument(xml_file, parse_dtd);
        var nsmgr = _engine.GetXmlNameSpaceManager(xml_file, parse_dtd);
        if (nsmgr == null || xmlDocument == null)
        {
            _engine.Reporting.AddFinding(
                    action: action, 
                    subjectDetailsText:_engine.Localization.AddWrapper("i18n_rpt_cannot_load_index_file"), 
                    overrideActivitySubject: true,
                    findingItems: xml_file);
            return;
        }

        var excludeStfs = new List<string>();
        // This must run before SelectNodes because it can change xpath through ref. Its return
        // value and excludeStfs are used only by ShouldSkipStf.
        var skipStfCheck = WorkflowExtensionEctdStf.GetStfSpecificXPath(_engine, ref xpath, ref excludeStfs);

        // Find all STF leaf nodes
        var leafNodes = xmlDocument.SelectNodes(xpath, nsmgr)!;

        foreach (XmlNode leafNode in leafNodes)
        {
            // Check if STF should be skipped
            if (WorkflowExtensionEctdStf.ShouldSkipStf(skipStfCheck, excludeStfs, leafNode)) continue;

             //Get version and href attributes
            var v_version = "";
            // If the leaf has no version attribute, v_version stays "". That leads to a finding
            // later, as long as the STF file has a dtd-version.
            if (leafNode.SelectSingleNode("@version") != null) v_version = leafNode.SelectSingleNode("@version", nsmgr)!.InnerText;
            var hrefNode = leafNode.SelectSingleNode("@xlink:href", nsmgr);
            if (hrefNode == null) continue;
            // Unlike the other checks, the href is resolved against r_sequence_path rather than
            // the index file's own folder.
            var stfInHrefFull = _backboneManager.BuildFullPath(
                _engine.GetVariable<string>("r_sequence_path")!, 
                hrefNode.InnerText);
            if (string.IsNullOrEmpty(stfInHrefFull)) continue;

            var stfNdXmlDoc = _engine.GetXmlDocument(stfInHrefFull, parse_dtd);
            var stfNdXmlNsMgr = _engine.GetXmlNameSpaceManager(stfInHrefFull, parse_dtd);
            if (stfNdXmlNsMgr == null || stfNdXmlDoc == null) continue;

            // Find the dtd-version attribute to get the version
            var dtdVersionNode = stfNdXmlDoc.SelectSingleNode("//@dtd-version", stfNdXmlNsMgr);
            if (dtdVersionNode == null)
            {
                // The missing dtd-version shows up as nothing after "Version in STF:".
                _engine.Reporting.AddFinding(
                    action: action, 
                    subjectDetailsText: _engine.RemoveAppPathFromPath(stfInHrefFull), 
                    overrideActivitySubject: true, 
                    findingItems: "Version in STF leaf in index.xml:" + v_version + " / Version in STF:");
                continue;
            }

            // Extract version from version attribute and trim
            var v_version_from_index = DtdVersionRegex().Match(v_version).Value;
            if (!string.IsNullOrEmpty(v_version_from_index)) v_version_from_index = v_version_from_index.Trim();

            // Check if version matches the DTD
            if (string.IsNullOrEmpty(v_version_from_index) || !v_version_from_index.Equals(dtdVersionNode.InnerText))
            {
                _engine.Reporting.AddFinding(
                    action: action, 
                    subjectDetailsText: _engine.RemoveAppPathFromPath(stfInHrefFull), 
                    overrideActivitySubject: true, 
                    findingItems: "Version in STF leaf in index.xml:" + v_version + " / Version in STF:" + dtdVersionNode.InnerText);
            }
        }
    }

    /// <summary>
    /// Matches a DTD version at the end of the string
    /// </summary>
    [GeneratedRegex("[0-9]+\\.[0-9]+[ ]*$")]
    private static partial Regex DtdVersionRegex();
}
