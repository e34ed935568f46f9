/*
 * Runs one item through the workflow engine listener of a given job, and can mark the current
 * activity as the target for the item's output. Execute requires item_guid and reports a missing
 * one through HandleError before it touches the listener. Inside a single try block it sets the
 * context variable, runs the item, clears the variable and records success. Any exception from
 * these steps goes to HandleError with a localized message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Internal;

[ExcludeFromCodeCoverage]
public class RunItemAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<RunItemAction> _logger;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "job_id",
        "item_guid",
        "redirect_output",
        "save_success_to",
        "report_error",
        "save_error_to"
    };

    public RunItemAction(IWorkflowEngine engine, ILogger<RunItemAction> logger)
    {
        _engine = engine;
        _logger = logger;
    }

    public string Id { get => ActionIds.RunItem.ToString(); }

    public string Category { get => "Internal"; }

    public string Subject { get => "Workflow Engine"; }

    public string Name { get => "Run Item"; }

    public string LicenseKey { get => "General"; }

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string jobID = parameters.GetParameterResolved("job_id");
        string itemId = parameters.GetParameterResolved("item_guid");
        bool redirectOutput = _engine.BoolFromString(parameters.GetParameterResolved("redirect_output", false, "false"));
        string successVarName = parameters.GetParameterResolved("save_success_to").Trim();
        bool reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));
        string errorVarName = parameters.GetParameterResolved("save_error_to").Trim();

        // Only the item id is checked; an empty job_id is passed to GetEngineListener as it is.
        if (string.IsNullOrEmpty(itemId))
        {
            _engine.HandleError(action, successVarName, errorVarName, reportError, string.Empty, "Value for item_guid must be provided.");
            return;
        }
        try
        {
            if (redirectOutput)
            {
                // Stores the guid of the activity running this action while the item runs; the
                // step after RunItem resets it to an empty string. Both steps happen only when
                // redirect_output is true.
                _engine.SetVariable("r_invoke_item_context_activity", action.Activity.Guid);
            }
            _engine.GetEngineListener(jobID).RunItem(itemId);
            if (redirectOutput)
            {
                _engine.SetVariable("r_invoke_item_context_activity", "");
            }
            if (!string.IsNullOrEmpty(successVarName))
            {
                // Success is recorded only after RunItem returns without throwing.
                _engine.SetVariable(successVarName, "true");
            }
        }
        catch (Exception e)
        {
            _engine.HandleError(action, successVarName, errorVarName, reportError, string.Empty, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_error_accessing_workflow_engine", "Accessing remote Workflow Engine failed."), e);
        }
    }
}
