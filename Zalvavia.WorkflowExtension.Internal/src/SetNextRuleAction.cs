/*
 * Tells the engine which rule to resume at by storing that rule's guid in the p_profile_resume_at
 * variable. It can also switch the execution mode to resuming. An empty rule_guid makes the action
 * do nothing.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Internal;

[ExcludeFromCodeCoverage]
public class SetNextRuleAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<SetNextRuleAction> _logger;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "rule_guid",
        "ignore_conditions"
    };

    public SetNextRuleAction(IWorkflowEngine engine, ILogger<SetNextRuleAction> logger)
    {
        _engine = engine;
        _logger = logger;
    }

    public string Id { get => ActionIds.SetNextRule.ToString(); }

    public string Category { get => "Internal"; }

    public string Subject { get => "Flow Control"; }

    public string Name { get => "Set Next Rule"; }

    public string LicenseKey { get => "General"; }

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        // The parameter is optional with an empty default, so a missing parameter leads to the
        // early return below.
        string ruleGuid = parameters.GetParameterResolved("rule_guid", false, "");
        bool ignoreConditions = _engine.BoolFromString(parameters.GetParameterResolved("ignore_conditions", false, "false"));

        if (string.IsNullOrEmpty(ruleGuid))
        {
            return;
        }

        // The lookup only feeds a log message: an unknown guid is logged as an error, but the
        // resume variable is still set to it.
        var referencedWf = _engine.Profile.GetActivity(ruleGuid);
        if (referencedWf == null)
        {
            _logger.LogError("Possible error in SetNextRule? Rule does not exist: {0}", ruleGuid);
        }
        _engine.SetVariable("p_profile_resume_at", ruleGuid);

        // When ignore_conditions is false, r_execution_mode keeps its current value rather than
        // being reset.
        if (ignoreConditions == true)
        {
            _engine.SetVariable("r_execution_mode", "resuming");
        }
    }
}
