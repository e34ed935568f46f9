/*
 * Archives one job through the job management client. Unlike the abort action, it takes no user
 * parameters: the client is always built from the r_user_id and r_user_name workflow variables,
 * while job_id falls back to r_job_id. Errors inside the client block are logged, optionally
 * reported as a finding, and written as "false" to the optional success variable; on success that
 * variable gets "true".
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace Zalvavia.Workflow.Extension.JobHandling
{
    public class ArchiveJobAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly ILogger<ArchiveJobAction> _logger;

        /// <summary>
        /// Parameters the workflow may set for this action; user identity is not among them.
        /// </summary>
        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            "job_id",
            "report_finding",
            "save_success_to",
        };

        public ArchiveJobAction(IWorkflowEngine engine, ILogger<ArchiveJobAction> logger)
        {
            _engine = engine;
            _logger = logger;
        }

        public string Id => ActionIds.ArchiveJob.ToString();
        public string Category => "Internal";
        public string Subject => "Job Control";
        public string Name => "Archive Job";
        public string LicenseKey => "General";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            var jobId = parameters.GetParameterResolved("job_id");
            bool reportFinding = _engine.BoolFromString(parameters.GetParameterResolved("report_finding", false, "false"));
            string saveSuccessTo = parameters.GetParameterResolved("save_success_to", false, "").Trim();

            string rJobId = _engine.GetVariable<string>("r_job_id", "");
            // The current user's id comes from r_user_id; empty or non-numeric text gives null,
            // not an exception.
            int? userId = int.TryParse(_engine.GetVariable<string>("r_user_id", ""), out int parsedUserId) ? parsedUserId : null;

            try
            {
                var imsClient = _engine.GetJobManagementServicesClient(userId, _engine.GetVariable<string>("r_user_name", ""));
                // The fallback to the current job runs after the client is created, so it is
                // skipped when client creation throws, and the log below then shows the raw
                // parameter.
                if (string.IsNullOrEmpty(jobId))
                {
                    jobId = rJobId;
                }
                // The archive request uses the same client and job id resolution as the abort
                // action, differing only in the call made here.
                imsClient.ArchiveJob(jobId);

                if (!string.IsNullOrEmpty(saveSuccessTo))
                {
                    _engine.SetVariable(saveSuccessTo, "true");
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Could not archive job {0}", jobId);

                if (reportFinding)
                {
                    _engine.Reporting.AddFinding(action, null, null, "Could not archive job " + jobId, false, false, false, e.Message);
                }
                if (!string.IsNullOrEmpty(saveSuccessTo))
                {
                    _engine.SetVariable(saveSuccessTo, "false");
                }
            }
        }
    }
}
