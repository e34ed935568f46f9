/*
 * Reports STF links that point into another sequence. It reads the backbones that an earlier step
 * stored in the workflow variable r_backbones_found and keeps only those that are selected and
 * belong to the current sequence. For each one it loads the XML, selects nodes with the configured
 * xpath and treats each node's text as a link. If the file part before '#' resolves outside the
 * folder held in r_sequence_path_backslash, it adds a finding. If there are no backbones, it adds
 * one processing-error finding and stops; a backbone that fails to load gets its own finding, and
 * the loop moves on.
 */
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Common;
using System.ComponentModel;
using System.IO;
using System;
using System.Xml;
using System.Collections.Generic;

namespace Zalvavia.Workflow.Extension.eCTD.STF;

public class STFCheck_CumulativeAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly IBackboneManager _backboneManager;

    /// <summary>
    /// These are the keys that Execute reads through GetParameterResolved.
    /// </summary>
    public IEnumerable<string> Parameters { get; } = new HashSet<string> {
        "backbones",
        "xpath",
        "parse_dtd"
    };

    public STFCheck_CumulativeAction(IWorkflowEngine engine, IBackboneManager backboneManager)
    {
        _engine = engine;
        _backboneManager = backboneManager;
    }

    public string Id => ActionIds.STFCheck_Cumulative.ToString();
    public string Category => "eCTD";
    public string Subject => "STF Analysis";
    public string Name => "Cumulative not allowed";

    public string LicenseKey => "eCTD"; //NOSONAR


    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        // The selected keys are passed to IsBackboneSelectedAndInCurrentSequence to filter each
        // backbone.
        var selectedbbkeys = parameters.GetParameterResolved("backbones", false);
        var xpath = parameters.GetParameterResolved("xpath", false);
        var parse_dtd = _engine.BoolFromString(parameters.GetParameterResolved("parse_dtd", false));

        var backbones = _engine.GetVariable<List<IdentifiedBackbone>>("r_backbones_found", null);
        if (backbones == null)
        {
            _engine.Reporting.AddFinding(
                    action: action, 
                    subjectDetailsText: _engine.Localization.AddWrapper("i18n_rule_error_processing"), 
                    overrideActivitySubject: true, 
                    findingItems: _engine.Localization.AddWrapper("i18n_rpt_no_backbones_found"));
            return;
        }

        foreach (var backbone in backbones!)
        {
            // Check if backbone selected
            if (!backbone.IsBackboneSelectedAndInCurrentSequence(selectedbbkeys)) continue;

            var xmlDocument = _engine.GetXmlDocument(backbone.FileName, parse_dtd);
            var nsmgr = _engine.GetXmlNameSpaceManager(backbone.FileName, parse_dtd);
            if (nsmgr == null)
            {
                _engine.Reporting.AddFinding(
                    action: action,
                    subjectDetailsText: _engine.Localization.AddWrapper("i18n_rpt_cannot_load_file"),
                    overrideActivitySubject: true,
                    findingItems: backbone.FileName);
                continue;
            }

            // Iterate STF files
            var elements = xmlDocument.SelectNodes(xpath, nsmgr);
            foreach (XmlNode element in elements!)
            {
                // Get href attribute
                var href = element.InnerText;
                var hrefIndex = href.IndexOf('#');
                // Only links with a '#' that is not the first character are checked. For example,
                // "../0001/m5/stf.xml#s1" gives the file part "../0001/m5/stf.xml". A pure
                // fragment such as "#s1" (index 0) and a link with no '#' (index -1) are skipped.
                if (hrefIndex > 0)
                {
                    //maybe cumulative?
                    var href_file_comp = href.Substring(0, hrefIndex);
                    // The file part is resolved relative to the folder of the backbone file that
                    // holds the link.
                    href_file_comp = _backboneManager.BuildFullPath(new FileInfo(backbone.FileName).DirectoryName!, href_file_comp);

                    // An empty resolved path never counts as a cross-sequence link.
                    var link = (!string.IsNullOrEmpty(href_file_comp) && 
                        !_backboneManager.IsFileInContextFolder(href_file_comp, _engine.GetVariable("r_sequence_path_backslash", ""), true));

                    if (link)
                    {
                        // The finding shows the backbone path without the application path,
                        // followed by the raw link including its fragment.
                        _engine.Reporting.AddFinding(
                                action: action, 
                                subjectDetailsText: _engine.Localization.AddWrapper("i18n_txt_rpt_stf_referencing_other_sequence"), 
                                findingItems: _engine.RemoveAppPathFromPath(backbone.FileName) + " ==> " + element.InnerText);
                    }
                }
            }
        }
    }
}
