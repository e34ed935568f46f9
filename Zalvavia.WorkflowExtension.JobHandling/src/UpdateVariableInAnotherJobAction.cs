/*
 * Sets a variable in another job's workflow through an engine listener for that job. Execute
 * requires both job_id and variable_name, has no fallback to the current job, and returns early
 * when either is blank. It fetches the listener with GetEngineListener and calls Set with the name
 * and value. Outcomes go to optional variables: save_success_to receives "true" or "false".
 * save_error_to receives a fixed message when input is missing, or the exception message on
 * failure.
 */
using System;
using System.Collections.Generic;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.JobHandling;

public class UpdateVariableInAnotherJobAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<UpdateVariableInAnotherJobAction> _logger;

    public UpdateVariableInAnotherJobAction(IWorkflowEngine engine, ILogger<UpdateVariableInAnotherJobAction> logger)
    {
        _engine = engine;
        _logger = logger;
    }

    public IEnumerable<string> Parameters { get; } = new HashSet<string>()
    {
        "job_id",
        "variable_name",
        "value",
        "report_error",
        "save_success_to",
        "save_error_to"
    };

    public string Id
    {
        get { return ActionIds.UpdateVariableInAnotherJob.ToString(); }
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
        get { return "Set Variable in another Job"; }
    }

    public string LicenseKey
    {
        get { return "General"; }
    }

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string jobId = parameters.GetParameterResolved("job_id");
        // Trimmed so that surrounding whitespace does not become part of the target variable's
        // name and a whitespace-only name fails validation.
        string variableName = parameters.GetParameterResolved("variable_name").Trim();
        string value = parameters.GetParameterResolved("value");
        // The finding switch here is report_error, not report_finding, and it resolves to "false"
        // when unset.
        bool reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));
        string saveJobErrorToVariable = parameters.GetParameterResolved("save_error_to").Trim();
        string saveJobSuccessToVariable = parameters.GetParameterResolved("save_success_to").Trim();

        // Missing input is reported without contacting the other job. The error variable is
        // written before the success variable.
        if (string.IsNullOrEmpty(jobId) || string.IsNullOrEmpty(variableName))
        {
            _logger.LogError("Job id and/or variable name not given.");
            if (reportError)
                _engine.Reporting.AddFinding(action, subjectDetailsText: $"Could not update setting",
                    findingItems: "Job Id and/or variable name not provided.");
            if (!string.IsNullOrEmpty(saveJobErrorToVariable))
            {
                _engine.SetVariable(saveJobErrorToVariable, "Job Id and/or variable name not provided.");
            }

            if (!string.IsNullOrEmpty(saveJobSuccessToVariable))
            {
                _engine.SetVariable(saveJobSuccessToVariable, "false");
            }
            return;
        }

        try
        {
            // The listener lookup and Set share one try. An unknown job id and a failing Set
            // therefore both land in the catch below.
            IWorkflowEngineListener listener = _engine.GetEngineListener(jobId);
            listener.Set(variableName, value);
            if (!string.IsNullOrEmpty(saveJobSuccessToVariable))
            {
                _engine.SetVariable(saveJobSuccessToVariable, "true");
            }
        }
        catch (Exception ex)
        {
            // The exception message goes into a finding when enabled and into the error variable
            // when one is named.
            _logger.LogError(ex, "Could not update variable for job {0}", jobId);
            if (reportError)
                _engine.Reporting.AddFinding(action, subjectDetailsText: $"Could not update variable for job {jobId}",
                    findingItems: ex.Message);
            if (!string.IsNullOrEmpty(saveJobErrorToVariable))
            {
                _engine.SetVariable(saveJobErrorToVariable, ex.Message);
            }
            if (!string.IsNullOrEmpty(saveJobSuccessToVariable))
            {
                _engine.SetVariable(saveJobSuccessToVariable, "false");
            }
        }
    }
}
