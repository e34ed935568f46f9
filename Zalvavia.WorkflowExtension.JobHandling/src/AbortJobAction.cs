/*
 * Aborts one job through the job management client on behalf of a resolved user. Execute takes the
 * job id, user id and user name from the action's parameters and falls back to the r_job_id,
 * r_user_id and r_user_name workflow variables. It then builds a client for that user and calls
 * AbortJob. Failures inside the client block are caught, not rethrown: they are logged, optionally
 * reported as a finding, and recorded as "false" in the optional success variable, which otherwise
 * gets "true".
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace Zalvavia.Workflow.Extension.JobHandling
{
    public class AbortJobAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly ILogger<AbortJobAction> _logger;

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            var jobId = parameters.GetParameterResolved("job_id");
            // r_user_id is passed as the default value, and the empty check below also replaces a
            // parameter that resolves to an empty string.
            var userId = parameters.GetParameterResolved("user_id", false, _engine.GetVariable<string>("r_user_id", ""));
            var userName = parameters.GetParameterResolved("user_name", false, _engine.GetVariable<string>("r_user_name", ""));
            bool reportFinding = _engine.BoolFromString(parameters.GetParameterResolved("report_finding", false, "false"));
            string saveSuccessTo = parameters.GetParameterResolved("save_success_to", false, "").Trim();

            string rJobId = _engine.GetVariable<string>("r_job_id", "");
            if (string.IsNullOrEmpty(userId))
            {
                userId = _engine.GetVariable<string>("r_user_id", "");
            }
            if (string.IsNullOrEmpty(userName))
            {
                userName = _engine.GetVariable<string>("r_user_name", "");
            }
            // A missing or non-numeric id becomes null instead of failing; for example "42" gives
            // 42 and "abc" gives null.
            int? userIdNumeric = int.TryParse(userId, out int parsedUserId) ? parsedUserId : null;

            try
            {
                var imsClient = _engine.GetJobManagementServicesClient(userIdNumeric, userName);
                // Without a job_id, the current workflow's own job (r_job_id) is aborted.
                if (string.IsNullOrEmpty(jobId))
                {
                    jobId = rJobId;
                }
                imsClient.AbortJob(jobId);

                if (!string.IsNullOrEmpty(saveSuccessTo))
                {
                    _engine.SetVariable(saveSuccessTo, "true");
                }
            }
            catch (Exception e)
            {
                // If client creation threw, jobId here is still the raw parameter, possibly empty,
                // and not the r_job_id fallback.
                _logger.LogError(e, "Could not abort job {0}", jobId);

                if (reportFinding)
                {
                    _engine.Reporting.AddFinding(action, null, null, "Could not abort job " + jobId, false, false, false, e.Message);
                }
                if (!string.IsNullOrEmpty(saveSuccessTo))
                {
                    _engine.SetVariable(saveSuccessTo, "false");
                }
            }
        }

        public AbortJobAction(IWorkflowEngine engine, ILogger<AbortJobAction> logger)
        {
            _engine = engine;
            _logger = logger;
        }

        public string Id => ActionIds.AbortJob.ToString();
        public string Category => "Internal";
        public string Subject => "Job Control";
        public string Name => "Abort Job";
        public string LicenseKey => "General";

        /// <summary>
        /// Names of the parameters Execute reads; the user and job entries all have
        /// workflow-variable fallbacks.
        /// </summary>
        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            "job_id",
            "user_id",
            "user_name",
            "report_finding",
            "save_success_to",
        };
    }
}
