/*
 * Sends a named signal to the workflow engine listener of a given job and records success. Execute
 * resolves the job id and the signal, gets the listener and calls SendSignal within one try block.
 * If a success variable is named, it then writes "true" to it. Any exception from the lookup or
 * the send goes to HandleError with a localized message.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Internal;

[ExcludeFromCodeCoverage]
public class SendSignalAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<SendSignalAction> _logger;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "job_id",
        "signal",
        "save_success_to",
        "report_error",
        "save_error_to"
    };

    public SendSignalAction(IWorkflowEngine engine, ILogger<SendSignalAction> logger)
    {
        _engine = engine;
        _logger = logger;
    }

    public string Id { get => ActionIds.SendSignal.ToString(); }

    public string Category { get => "Internal"; }

    public string Subject { get => "Workflow Engine"; }

    public string Name { get => "Send a Signal"; }

    public string LicenseKey { get => "General"; }

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string jobID = parameters.GetParameterResolved("job_id");
        string signal = parameters.GetParameterResolved("signal");
        // The success and error variable names are not trimmed here, so surrounding spaces stay
        // part of the name.
        string successVarName = parameters.GetParameterResolved("save_success_to");
        bool reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));
        string errorVarName = parameters.GetParameterResolved("save_error_to");

        try
        {
            // Neither the job id nor the signal is checked; empty values go straight to the
            // listener.
            _engine.GetEngineListener(jobID).SendSignal(signal);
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
