/*
 * Runs the client's RemoveJob for one job on behalf of a resolved user, under the action Id and
 * name for deleting a removed job. Resolution matches the abort action: job_id, user_id and
 * user_name come from parameters, each falling back to the r_job_id, r_user_id or r_user_name
 * workflow variable. Exceptions from client creation or from the removal are logged, optionally
 * reported as a finding, and stored as "false" in the optional success variable; success stores
 * "true".
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace Zalvavia.Workflow.Extension.JobHandling
{
    public class DeleteRemovedJobAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly ILogger<DeleteRemovedJobAction> _logger;

        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            "job_id",
            "user_id",
            "user_name",
            "report_finding",
            "save_success_to",
        };

        public DeleteRemovedJobAction(IWorkflowEngine engine, ILogger<DeleteRemovedJobAction> logger)
        {
            _engine = engine;
            _logger = logger;
        }

        public string Id => ActionIds.DeleteRemovedJob.ToString();
        public string Category => "Internal";
        public string Subject => "Job Control";
        public string Name => "Delete removed Job";
        public string LicenseKey => "General";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            var jobId = parameters.GetParameterResolved("job_id");
            // The workflow variable is the resolution default, and the empty checks below also
            // replace a parameter that resolves to an empty string.
            var userId = parameters.GetParameterResolved("user_id", false, _engine.GetVariable<string>("r_user_id", ""));
            var userName = parameters.GetParameterResolved("user_name", false, _engine.GetVariable<string>("r_user_name", ""));
            bool reportFinding = _engine.BoolFromString(parameters.GetParameterResolved("report_finding", false, "false"));
            string saveSuccessTo = parameters.GetParameterResolved("save_success_to", false, "").Trim();

            string rJobId = _engine.GetVariable<string>("r_job_id", "");
            if (string.IsNullOrEmpty(userName))
            {
                userName = _engine.GetVariable<string>("r_user_name", "");
            }
            if (string.IsNullOrEmpty(userId))
            {
                userId = _engine.GetVariable<string>("r_user_id", "");
            }
            // Only a parseable integer is passed on; anything else, including an empty id, is sent
            // as null.
            int? userIdNumeric = int.TryParse(userId, out int parsedUserId) ? parsedUserId : null;

            try
            {
                var imsClient = _engine.GetJobManagementServicesClient(userIdNumeric, userName);
                if (string.IsNullOrEmpty(jobId))
                {
                    jobId = rJobId;
                }
                // The deletion is done with the client's RemoveJob call on the resolved job id.
                imsClient.RemoveJob(jobId);

                if (!string.IsNullOrEmpty(saveSuccessTo))
                {
                    _engine.SetVariable(saveSuccessTo, "true");
                }
            }
            catch (Exception e)
            {
                // The log and finding texts say "delete"; jobId holds the r_job_id fallback only
                // if the failure came after that fallback was applied.
                _logger.LogError(e, "Could not delete job {0}", jobId);

                if (reportFinding)
                {
                    _engine.Reporting.AddFinding(action, null, null, "Could not delete job " + jobId, false, false, false, e.Message);
                }
                if (!string.IsNullOrEmpty(saveSuccessTo))
                {
                    _engine.SetVariable(saveSuccessTo, "false");
                }
            }
        }
    }
}
