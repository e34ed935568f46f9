/*
 * Checks the file name of each selected backbone in the current sequence against a configurable
 * regular expression, reports each mismatch as a finding unless findings are hidden, and can store
 * all mismatched names in a workflow variable. The backbone list comes from the r_backbones_found
 * variable, so an earlier step must set it before this action runs.
 */
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using System.Text.RegularExpressions;

namespace Zalvavia.Workflow.Extension.eCTD.STF;

public class STFCheck_STFFileNameAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>()
    {
        "backbones",
        "regex",
        "save_results_to",
        "hide_findings"
    };

    public STFCheck_STFFileNameAction(IWorkflowEngine engine)
    {
        _engine = engine;
    }

    public string Id => ActionIds.STFCheck_STFFileName.ToString();

    public string Category => "eCTD";

    public string Subject => "STF Analysis";

    public string Name => "STF File Names";

    public string LicenseKey => "eCTD";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var backbones = parameters.GetParameterResolved("backbones");
        var regex = parameters.GetParameterResolved("regex", true);
        var hideFindings = _engine.BoolFromString(parameters.GetParameterResolved("hide_findings", true, "false"));
        var saveResultsInVariable = parameters.GetParameterResolved("save_results_to", true, "");

        // Regex.IsMatch succeeds when the pattern matches anywhere in FileName, so a pattern must
        // carry its own anchors to constrain the whole name.
        var fileNameRegex = new Regex(regex);
        var found_issues = new List<string>();
            
        var var_backbones_found = _engine.GetVariable("r_backbones_found", (List<IdentifiedBackbone>?)null);
        // Without the backbone list the action reports a processing error and stops, and the
        // save_results_to variable is not set.
        if (var_backbones_found is null)
        {
            _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rule_error_processing"), true, false, false, new[] { _engine.Localization.AddWrapper("i18n_rpt_no_backbones_found") });
            return;
        }

        foreach (var backbone in var_backbones_found)
        {
            if (backbone.IsBackboneSelectedAndInCurrentSequence(backbones) && !fileNameRegex.IsMatch(backbone.FileName))
            {
                if (!hideFindings)
                    _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_txt_rpt_stf_file_name_incorrect"), false, false, false, _engine.RemoveAppPathFromPath(backbone.FileName));
                // Names are collected even when hide_findings is true, so the saved variable holds
                // every mismatch either way.
                found_issues.Add(backbone.FileName);
            }
        }

        // Mismatches are joined with "|", so two bad files give "a.xml|b.xml"; with none, an empty
        // string is stored.
        if (!string.IsNullOrEmpty(saveResultsInVariable))
            _engine.SetVariable(saveResultsInVariable, string.Join("|",found_issues));
    }
}
