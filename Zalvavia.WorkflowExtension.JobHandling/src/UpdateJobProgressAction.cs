/*
 * Reports the progress of the job running this workflow. Execute takes the job id from r_job_id
 * and the message from progress_message. Once a job id is known, it stores the message in
 * p_progress_custom and follows one of two paths chosen by IsInAdamContext. In that context,
 * progress is only written to r_adam_ variables and the action returns. Otherwise the message is
 * sent to the job management service through SetProgress. message_is_text decides whether the
 * message is treated as free text or as a progress value.
 */
using System;
using System.Collections.Generic;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.JobHandling;

public class UpdateJobProgressAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<UpdateJobProgressAction> _logger;

    public UpdateJobProgressAction(IWorkflowEngine engine, ILogger<UpdateJobProgressAction> logger)
    {
        _engine = engine;
        _logger = logger;
    }

    public IEnumerable<string> Parameters { get; } = new HashSet<string>()
    {
        "progress_message",
        "message_is_text",
        "report_finding",
        "save_success_to"
    };

    public string Id
    {
        get { return ActionIds.UpdateJobProgress.ToString(); }
    }

    public string Category
    {
        get { return "Internal"; }
    }

    public string Subject
    {
        get { return "Job Control"; }
    }
    public string Name
    {
        get { return "Update Job Progress"; }
    }

    public string LicenseKey
    {
        get { return "General"; }
    }

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string jobId = _engine.GetVariable<string>("r_job_id", "");
        string progressMessage = parameters.GetParameterResolved("progress_message", false, "");
        // message_is_text resolves to "true" when unset, so an unset flag treats the message as
        // text.
        bool messageIsText = _engine.BoolFromString(parameters.GetParameterResolved("message_is_text", false, "true"));
        bool reportFinding = _engine.BoolFromString(parameters.GetParameterResolved("report_finding", false, "false"));
        string saveSuccessVariable = parameters.GetParameterResolved("save_success_to", false, "").Trim();

        // Computed once and used both for the variable updates and for the early return further
        // down.
        bool inAdamContext = IsInAdamContext();

        // Without a current job nothing is updated, and the success variable is not written.
        if (string.IsNullOrEmpty(jobId))
        {
            _logger.LogError("Job id and/or key not available.");
            if (reportFinding)
                _engine.Reporting.AddFinding(action, subjectDetailsText: $"Could not update setting",
                    findingItems: "Job Id and/or key not available.");
            return;
        }

        if (inAdamContext)
        {
            if (!messageIsText)
            {
                // A progress value may carry more text after a ";". Only the part before the first
                // ";" is parsed as a percentage, so "42.5;Copying" gives 42.5. Parsing uses the
                // current culture, and an unparsable value leaves the percentage variable
                // untouched.
                if (progressMessage.Contains(";"))
                {
                    if (double.TryParse(progressMessage.Substring(0, progressMessage.IndexOf(";", StringComparison.Ordinal)), out double parsedVal))
                    {
                        _engine.SetVariable<double>("r_adam_progress_percentage", parsedVal);
                    }
                }
                else
                {
                    if (double.TryParse(progressMessage, out double parsedVal))
                    {
                        _engine.SetVariable<double>("r_adam_progress_percentage", parsedVal);
                    }
                }
            }
            else
            {
                _engine.SetVariable("r_adam_progress_text", progressMessage);
            }
        }


        // Written on both paths, before the context check returns.
        _engine.SetVariable("p_progress_custom", progressMessage);

        // In this context the service is never called, and success is stored as the bool true
        // without any remote call.
        if (inAdamContext)
        {
            if (!string.IsNullOrEmpty(saveSuccessVariable))
            {
                _engine.SetVariable<bool>(saveSuccessVariable, true);
            }

            return;
        }

        try
        {
            IJobManagementServicesClient service = _engine.GetJobManagementServicesClient(0);

            // Plain text is wrapped into a semicolon-separated progress string with the text as
            // its second field. Any other message goes to SetProgress unchanged.
            if (messageIsText)
            {
                service.SetProgress(jobId, "-1.00 %;" + progressMessage + ";100;111");
            }
            else
            {
                service.SetProgress(jobId, progressMessage);
            }

            if (!string.IsNullOrEmpty(saveSuccessVariable))
            {
                _engine.SetVariable(saveSuccessVariable, "true");
            }
        }
        catch (Exception ex)
        {
            // Failures in creating the client or in SetProgress are logged and, when enabled,
            // reported as a finding. They also set the success variable to "false".
            _logger.LogError(ex, "Could not update job progress");
            if (reportFinding)
                _engine.Reporting.AddFinding(action, subjectDetailsText: "Could not update progress",
                    findingItems: ex.Message);
            if (!string.IsNullOrEmpty(saveSuccessVariable))
            {
                _engine.SetVariable<string>(saveSuccessVariable, "false");
            }
        }
    }

    /// <summary>
    /// True when the r_adam_systemversion variable holds any non-empty value.
    /// </summary>
    private bool IsInAdamContext()
    {
        return !string.IsNullOrEmpty(_engine.GetVariable<string>("r_adam_systemversion", String.Empty));

    }
}
