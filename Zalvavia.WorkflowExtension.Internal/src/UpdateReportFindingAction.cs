/*
 * Adds a finding or an informational entry to the report for a rule identified by guid. Execute
 * defaults the rule to the activity running this action and checks that the rule exists in the
 * profile. It then calls either UpdateFinding with a counter change or UpdateInfo without one. The
 * success variable reports whether the rule was found.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Internal;

[ExcludeFromCodeCoverage]
public class UpdateReportFindingAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<UpdateReportFindingAction> _logger;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "rule_guid",
        "subject",
        "findings_counter_update",
        "finding",
        "save_success_to"
    };

    public UpdateReportFindingAction(IWorkflowEngine engine, ILogger<UpdateReportFindingAction> logger)
    {
        _engine = engine;
        _logger = logger;
    }

    public string Id { get => ActionIds.UpdateReportFinding.ToString(); }

    public string Category { get => "Internal"; }

    public string Subject { get => "Reporting"; }

    public string Name { get => "Update Report Finding"; }

    public string LicenseKey { get => "General"; }

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string ruleGuid = parameters.GetParameterResolved("rule_guid", false, "");
        string subject = parameters.GetParameterResolved("subject", false, "");
        string finding = parameters.GetParameterResolved("finding", false, "");
        string counter = parameters.GetParameterResolved("findings_counter_update", false, "");
        string successVarName = parameters.GetParameterResolved("save_success_to").Trim();
        // as_info is optional and defaults to false, which selects UpdateFinding.
        bool asInfo = _engine.BoolFromString(parameters.GetParameterResolved("as_info", false, "false"));

        // A missing or non-integer counter such as "" or "+x" becomes 0 instead of failing; "3"
        // gives 3.
        if (!int.TryParse(counter, out int counterUpdt))
        {
            counterUpdt = 0;
        }

        // With no rule_guid, the entry is attached to the activity that runs this action.
        if (string.IsNullOrEmpty(ruleGuid))
        {
            ruleGuid = action.Activity.Guid;
        }

        var referencedWf = _engine.Profile.GetActivity(ruleGuid);
        if (referencedWf != null)
        {
            if (asInfo == false)
            {
                _engine.Reporting.UpdateFinding(ruleGuid, subject, counterUpdt, finding);
            }
            else
            {
                _engine.Reporting.UpdateInfo(ruleGuid, subject, finding);
            }

            if (!string.IsNullOrEmpty(successVarName))
            {
                _engine.SetVariable(successVarName, "true");
            }
        }
        else
        {
            // An unknown rule is not treated as an error here. It is logged at information level
            // and success is stored as "false".
            _logger.LogInformation("Could not find rule results to update finding for: {0}", ruleGuid);

            if (!string.IsNullOrEmpty(successVarName))
            {
                _engine.SetVariable(successVarName, "false");
            }
        }
    }
}
