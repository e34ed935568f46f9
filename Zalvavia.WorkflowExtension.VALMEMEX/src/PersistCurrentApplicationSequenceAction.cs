/*
 * Persists the submission cache's current submission unit and reports the outcome through workflow
 * variables. Failures are passed to the engine's error handler with a persist-specific message
 * key.
 */
#region

using System;
using System.Collections.Generic;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache;
using Microsoft.Extensions.Logging;

#endregion

namespace Zalvavia.Workflow.Extension.VALMEMEX;

public class PersistCurrentApplicationSequenceAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ISubmissionCache _submissionCache;

    public PersistCurrentApplicationSequenceAction(IWorkflowEngine engine, ISubmissionCache submissionCache)
    {
        _engine = engine;
        _submissionCache = submissionCache;
    }

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "save_success_to",
        "save_error_to",
        "report_error"
    };

    public string Id => ActionIds.PersistCurrentApplicationSequence.ToString();
    public string Category => "VALMEMEX (eCTD 4.0)";
    public string Subject => "General";
    public string Name => "Persist current application sequence";
    public string LicenseKey => "eCTD";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var saveSuccessTo = parameters.GetParameterResolved("save_success_to", false, string.Empty).Trim();
        var saveErrorTo = parameters.GetParameterResolved("save_error_to", false, string.Empty).Trim();
        var reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false").Trim());

        // Success is preset to true and the error variable cleared. This action has no result
        // variable, so these two are its only output.
        _engine.SetVariable(saveSuccessTo, true);
        _engine.SetVariable(saveErrorTo, string.Empty);

        try
        {
            // This call is the only work done, so any exception it raises goes to HandleError
            // along with the success and error variable names.
            _submissionCache.PersistCurrentSubmissionUnit();
        }
        catch (Exception ex)
        {
            _engine.HandleError(action,
                saveSuccessTo,
                saveErrorTo,
                reportError,
                string.Empty,
                _engine.Localization.AddWrapper("i18n_txt_rpt_persist_application_sequence_error"),
                ex);
        }
    }
}
