/*
 * Assigns a user to a job through the job management service client. Execute resolves the job id
 * and the user from the action parameters, and when they are blank it falls back to the r_job_id
 * and r_user_id workflow variables of the running job. It then calls SetUser. The outcome goes
 * into an optional success variable as "true" or "false". Each failure is also logged and, when
 * report_finding is true, added as a finding.
 */
using System;
using System.Collections.Generic;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.JobHandling;

public class SetJobUserAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<SetJobUserAction> _logger;

    public SetJobUserAction(IWorkflowEngine engine, ILogger<SetJobUserAction> logger)
    {
        _engine = engine;
        _logger = logger;
    }


    /// <summary>
    /// Names of the parameters this action declares to the engine. Being a HashSet, each name
    /// appears once.
    /// </summary>
    public IEnumerable<string> Parameters { get; } = new HashSet<string>()
    {
        "job_id",
        "user_id",
        "report_finding",
        "save_success_to",
    };

    public string Id
    {
        get { return ActionIds.SetJobUser.ToString(); }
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
        get { return "Set Job User"; }
    }

    public string LicenseKey
    {
        get { return "General"; }
    }

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string jobId = parameters.GetParameterResolved("job_id");
        string userId = parameters.GetParameterResolved("user_id");
        string name = parameters.GetParameterResolved("user_name");
        // report_finding resolves to "false" when unset, and the engine turns the text into a
        // bool.
        bool reportFinding = _engine.BoolFromString(parameters.GetParameterResolved("report_finding", false, "false"));
        string successVariable = parameters.GetParameterResolved("save_success_to");
        // Read up front so that a blank job_id can fall back to the job running this workflow.
        string currentJobId = _engine.GetVariable<string>("r_job_id", "");

        // The current workflow user's id fills in only when both the id and the name are blank. A
        // name given alone is passed on with a null id.
        if (string.IsNullOrEmpty(userId) && string.IsNullOrEmpty(name))
        {
            userId = _engine.GetVariable<string>("r_user_id", "");
        }

        // Non-numeric or empty ids become null instead of throwing: "42" gives 42 and "abc" gives
        // null. SetUser may therefore receive only a name.
        int? userIdInt = int.TryParse(userId, out int userIdIntValue) ? userIdIntValue : null;

        try
        {
            // The client is obtained inside the try, so a failure to create it is handled like a
            // failing SetUser call.
            IJobManagementServicesClient service = _engine.GetJobManagementServicesClient(0);
            if (string.IsNullOrEmpty(jobId))
            {
                jobId = currentJobId;
            }

            // When both the parameter and r_job_id are empty there is no job to change. The
            // failure branch then runs without calling the service.
            if (!string.IsNullOrEmpty(jobId))
            {
                service.SetUser(jobId, userIdInt, name);
                if (!string.IsNullOrEmpty(successVariable))
                {
                    _engine.SetVariable(successVariable, "true");
                }
            }
            else
            {
                _logger.LogError("Job id is empty!");
                if (reportFinding)
                {
                    _engine.Reporting.AddFinding(action, subjectDetailsText: $"Could not set user for job {jobId}", findingItems: "Job id is empty!");
                }

                if (!string.IsNullOrEmpty(successVariable))
                {
                    _engine.SetVariable<string>(successVariable, "false");
                }
            }
        }
        catch (Exception ex)
        {
            // Any exception from creating the client or from SetUser ends here, and the success
            // variable, if named, becomes "false".
            _logger.LogError(ex, "Could not set user");
            if (reportFinding)
            {
                _engine.Reporting.AddFinding(action, subjectDetailsText: "Could not set user", findingItems: ex.Message);
            }

            if (!string.IsNullOrEmpty(successVariable))
            {
                _engine.SetVariable<string>(successVariable, "false");
            }
        }
    }
}
