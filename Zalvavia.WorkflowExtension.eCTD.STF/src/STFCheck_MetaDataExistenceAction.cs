/*
 * Reports referenced XML files that lack a metadata value. It loads the index file, selects
 * references with xpath, opens each referenced file and adds a finding when xpath_metadata selects
 * no node or a node with empty text. An xpath starting with "r_stf_leaf_ids:" turns on ID mode. In
 * that mode the prefix is removed, selected elements are kept only if their @ID is one of the
 * colon-separated values in the workflow variable r_stf_leaf_ids, and the path is taken from their
 * xlink:href. Otherwise each selected node's text is the path. Files that are missing or cannot be
 * loaded are skipped without a finding.
 */
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using System.ComponentModel;
using System;
using System.Xml;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Zalvavia.Workflow.Extension.eCTD.STF;

public class STFCheck_MetaDataExistenceAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly IBackboneManager _backboneManager;

    public IEnumerable<string> Parameters { get; } = new HashSet<string> {
        "xml_file",
        "xpath",
        "xpath_metadata",
        "parse_dtd"
    };

    public STFCheck_MetaDataExistenceAction(IWorkflowEngine engine, IBackboneManager backboneManager)
    {
        _engine = engine;
        _backboneManager = backboneManager;
    }

    public string Id => ActionIds.STFCheck_MetaDataExistence.ToString();
    public string Category => "eCTD";
    public string Subject => "STF Analysis";
    public string Name => "STF Meta Data Existence";

    public string LicenseKey => "eCTD"; //NOSONAR


    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var xml_file = parameters.GetParameterResolved("xml_file", false);
        var xpath = parameters.GetParameterResolved("xpath", false);
        var xpath_metadata = parameters.GetParameterResolved("xpath_metadata", false);
        var parse_dtd = _engine.BoolFromString(parameters.GetParameterResolved("parse_dtd", false));

        xml_file = _backboneManager.GetIndexFileFromBackboneKeyOrFile(action, xml_file,true);
        if (string.IsNullOrEmpty(xml_file)) return;

        var xmlDocument = _engine.GetXmlDocument(xml_file, parse_dtd);
        var nsmgr = _engine.GetXmlNameSpaceManager(xml_file, parse_dtd);
        if (nsmgr == null || xmlDocument == null)
        {
            _engine.Reporting.AddFinding(
                    action: action, 
                    subjectDetailsText: _engine.Localization.AddWrapper("i18n_rpt_cannot_load_file"), 
                    overrideActivitySubject: true, 
                    findingItems: xml_file);
            return;
        }
            
        var stfattrRIds = new List<string>();
        var stftagbyID = false;
        if (xpath.StartsWith("r_stf_leaf_ids:"))
        {
            // For example, "a:b" gives ["a","b"]. An unset variable gives [""], so only an element
            // whose @ID is empty would match.
            stfattrRIds.AddRange(_engine.GetVariable<string>("r_stf_leaf_ids", "")!.Split(':'));

            // Replace removes every occurrence of the text, not only the prefix.
            xpath = xpath.Replace("r_stf_leaf_ids:", "");
            stftagbyID = true;
        }

        foreach (XmlNode element in xmlDocument.SelectNodes(xpath, nsmgr)!)
        {
            var elFile = element;
            if (stftagbyID)
            {
                // Matching uses List.Contains, so it is an exact, case-sensitive string match.
                if (!stfattrRIds.Contains(element.SelectSingleNode("@ID")!.Value)) continue;
                elFile = element.SelectSingleNode("@xlink:href", nsmgr);
                if (elFile == null) continue;
            }

            // References are resolved relative to the index file's folder.
            var file = _backboneManager.BuildFullPath(new FileInfo(xml_file).DirectoryName!, elFile.InnerText);

            if (!_backboneManager.FileExists(file)) continue;

            var referencedDocument = _engine.GetXmlDocument(file, parse_dtd);
            var referencedNsmgr = _engine.GetXmlNameSpaceManager(file, parse_dtd);
            if (referencedNsmgr == null || referencedDocument == null) continue;

            // No namespace manager is passed here, so xpath_metadata cannot use namespace
            // prefixes.
            var node = referencedDocument.SelectSingleNode(xpath_metadata);
            // Text made only of whitespace is not empty, so it counts as present.
            if (node == null || string.IsNullOrEmpty(node.InnerText))
                _engine.Reporting.AddFinding(
                    action: action, 
                    subjectDetailsText: _engine.Localization.AddWrapper("i18n_txt_rpt_stf_missing_metadata"), 
                    overrideActivitySubject: false, 
                    findingItems: _engine.RemoveAppPathFromPath(file));
        }
    }
}
