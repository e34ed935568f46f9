/*
 * Changes one parameter of an action inside an activity, through the workflow engine listener of a
 * given job. Execute resolves the target (activity id, action index, parameter name), the new
 * value and an advanced-mode flag. It validates only the index, then makes one SetActionParam call
 * on the listener. Success is written after that call returns, and failures from the lookup or the
 * call go to HandleError with a localized message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Internal;

[ExcludeFromCodeCoverage]
public class SetActionParamAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<SetActionParamAction> _logger;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "job_id",
        "activity_id",
        "action_index",
        "param_name",
        "value",
        "is_advanced_mode",
        "save_success_to",
        "report_error",
        "save_error_to"
    };

    public SetActionParamAction(IWorkflowEngine engine, ILogger<SetActionParamAction> logger)
    {
        _engine = engine;
        _logger = logger;
    }

    public string Id { get => ActionIds.SetActionParam.ToString(); }

    public string Category { get => "Internal"; }

    public string Subject { get => "Workflow Engine"; }

    public string Name { get => "Set action parameter"; }

    public string LicenseKey { get => "General"; }

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string jobID = parameters.GetParameterResolved("job_id");
        string activityId = parameters.GetParameterResolved("activity_id");
        string actionIndex = parameters.GetParameterResolved("action_index");
        string paramName = parameters.GetParameterResolved("param_name");
        string value = parameters.GetParameterResolved("value");
        // is_advanced_mode defaults to false when it is not given, and is passed unchanged to the
        // listener.
        bool advancedMode = _engine.BoolFromString(parameters.GetParameterResolved("is_advanced_mode", false, "false"));
        string successVarName = parameters.GetParameterResolved("save_success_to");
        bool reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));
        string errorVarName = parameters.GetParameterResolved("save_error_to");

        // The index must parse as an integer: "2" becomes 2. A value such as "two" or "" is
        // reported with its raw text in the message, and the method returns before any listener is
        // fetched.
        if (!int.TryParse(actionIndex, out int actionInd))
        {
            _engine.HandleError(action, successVarName, errorVarName, reportError, string.Empty, $"action_index of value '{actionIndex}' is not valid.");
            return;
        }
        try
        {
            // activityId, paramName and value are forwarded without checks.
            _engine.GetEngineListener(jobID).SetActionParam(activityId, actionInd, paramName, value, advancedMode);
            if (!string.IsNullOrEmpty(successVarName))
            {
                _engine.SetVariable(successVarName, "true");
            }
        }
        catch (Exception e)
        {
            _engine.HandleError(action, successVarName, errorVarName, reportError, string.Empty, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_error_accessing_workflow_engine", "Accessing remote Workflow Engine failed."), e);
        }
    }
}
