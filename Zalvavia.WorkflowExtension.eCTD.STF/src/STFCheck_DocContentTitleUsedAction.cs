/*
 * Flags backbones in which the configured xpath matches anything. It reads r_backbones_found from
 * the workflow and keeps only backbones that are selected and in the current sequence. It adds one
 * finding naming the file whenever the xpath returns at least one node. If there are no backbones,
 * it adds one processing-error finding and stops. A file that cannot be loaded is only logged, not
 * reported.
 */
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Common;
using System.ComponentModel;
using Microsoft.Extensions.Logging;
using System.Collections.Generic;

namespace Zalvavia.Workflow.Extension.eCTD.STF;

public class STFCheck_DocContentTitleUsedAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<STFCheck_DocContentTitleUsedAction> _logger;

    public IEnumerable<string> Parameters { get; } = new HashSet<string> {
        "backbones",
        "xpath",
        "parse_dtd"
    };

    public STFCheck_DocContentTitleUsedAction(IWorkflowEngine engine, ILogger<STFCheck_DocContentTitleUsedAction> logger)
    {
        _engine = engine;
        _logger = logger;
    }

    public string Id => ActionIds.STFCheck_DocContentTitleUsed.ToString();
    public string Category => "eCTD";
    public string Subject => "STF Analysis";
    public string Name => "STF doc-content title used";

    public string LicenseKey => "eCTD"; //NOSONAR


    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var selectedbbkeys = parameters.GetParameterResolved("backbones", false);
        var xpath = parameters.GetParameterResolved("xpath", false);
        var parse_dtd = _engine.BoolFromString(parameters.GetParameterResolved("parse_dtd", false));

        var backbones = _engine.GetVariable<List<IdentifiedBackbone>>("r_backbones_found", null);
        if (backbones == null)
        {
            _engine.Reporting.AddFinding(action, subjectDetailsText: _engine.Localization.AddWrapper("i18n_rule_error_processing"), overrideActivitySubject: true, findingItems: _engine.Localization.AddWrapper("i18n_rpt_no_backbones_found"));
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
                // A load failure goes to the log only, so it never shows up in the report.
                _logger.LogError("Could not load xml file {0}", backbone.FileName);
                continue;
            }

            // One finding per file, however many nodes match. Which nodes matched is not recorded.
            if (xmlDocument.SelectNodes(xpath, nsmgr).Count > 0)
                _engine.Reporting.AddFinding(action, subjectDetailsText: _engine.Localization.AddWrapper("i18n_txt_rpt_issues_found"), findingItems: _engine.RemoveAppPathFromPath(backbone.FileName), overrideActivitySubject: false);
        }
    }
}
