/*
 * Changes one setting of a job through the job management service client. Execute reads job_id,
 * key and value; a blank job_id falls back to the current job in r_job_id. With no job at all, or
 * with a blank key, it stops before any service call. Otherwise it calls UpdateJobSetting with the
 * resolved id. The optional success variable records "true" or "false", and failures are logged
 * and, if report_finding is true, added as findings.
 */
using System;
using System.Collections.Generic;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.JobHandling;

public class UpdateJobSettingAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<UpdateJobSettingAction> _logger;

    public UpdateJobSettingAction(IWorkflowEngine engine, ILogger<UpdateJobSettingAction> logger)
    {
        _engine = engine;
        _logger = logger;
    }

    public IEnumerable<string> Parameters { get; } = new HashSet<string>()
    {
        "job_id",
        "key",
        "value",
        "report_finding",
        "save_success_to"
    };

    public string Id
    {
        get { return ActionIds.UpdateJobSetting.ToString(); }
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
        get { return "Update Job Setting"; }
    }

    public string LicenseKey
    {
        get { return "General"; }
    }

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string jobId = parameters.GetParameterResolved("job_id");
        string key = parameters.GetParameterResolved("key");
        string value = parameters.GetParameterResolved("value");
        bool reportFinding = _engine.BoolFromString(parameters.GetParameterResolved("report_finding", false, "false"));
        // The success variable name is trimmed, so a whitespace-only name counts as not given.
        string saveSuccessVariable = parameters.GetParameterResolved("save_success_to", false, "").Trim();

        // Read before validation, so the check below accepts either an explicit job id or the
        // current one.
        string currentJobId = _engine.GetVariable<string>("r_job_id", "");

        // Validation failures set success to "false" and return without creating a client. The
        // value itself is not checked and may be empty.
        if ((string.IsNullOrEmpty(jobId) && string.IsNullOrEmpty(currentJobId)) || string.IsNullOrEmpty(key))
        {
            _logger.LogError("Job id and/or key not given.");
            if (reportFinding)
                _engine.Reporting.AddFinding(action, subjectDetailsText: $"Could not update setting",
                    findingItems: "Job Id and/or key not provided.");
            if (!string.IsNullOrEmpty(saveSuccessVariable))
            {
                _engine.SetVariable(saveSuccessVariable, "false");
            }

            return;
        }

        try
        {
            // An explicit job_id takes precedence; only a blank one uses the current job.
            if (string.IsNullOrEmpty(jobId))
            {
                jobId = currentJobId;
            }

            IJobManagementServicesClient service = _engine.GetJobManagementServicesClient(0);
            service.UpdateJobSetting(jobId, key, value);
            if (!string.IsNullOrEmpty(saveSuccessVariable))
            {
                _engine.SetVariable(saveSuccessVariable, "true");
            }
        }
        catch (Exception ex)
        {
            // The log entry and the finding carry the resolved job id, so a fallback to the
            // current job shows up there.
            _logger.LogError(ex, "Could not update job setting for job {0}", jobId);
            if (reportFinding)
                _engine.Reporting.AddFinding(action, subjectDetailsText: $"Could not update setting for job {jobId}",
                    findingItems: ex.Message);
            if (!string.IsNullOrEmpty(saveSuccessVariable))
            {
                _engine.SetVariable(saveSuccessVariable, "false");
            }
        }
    }
}
