/*
 * Reads the progress of one job from the job management client and stores it in a workflow
 * variable. Execute first checks that job_id or the r_job_id variable names a job; with neither,
 * it logs, optionally reports a finding, sets the success variable to "false" and returns without
 * building a client. Otherwise it creates the client with user id 0, calls GetJobProgress, and
 * stores the result in save_to and "true" in the success variable. Exceptions are logged,
 * optionally reported, and leave success "false".
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace Zalvavia.Workflow.Extension.JobHandling
{
    public class GetJobProgressAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly ILogger<GetJobProgressAction> _logger;

        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            "job_id",
            "save_to",
            "report_finding",
            "save_success_to",
        };

        public GetJobProgressAction(IWorkflowEngine engine, ILogger<GetJobProgressAction> logger)
        {
            _engine = engine;
            _logger = logger;
        }

        public string Id => ActionIds.GetJobProgress.ToString();
        public string Category => "Internal";
        public string Subject => "Job Control";
        public string Name => "Get Job Progress";
        public string LicenseKey => "General";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            var jobId = parameters.GetParameterResolved("job_id");
            string saveTo = parameters.GetParameterResolved("save_to", false, "").Trim();
            bool reportFinding = _engine.BoolFromString(parameters.GetParameterResolved("report_finding", false, "false"));
            string saveSuccessTo = parameters.GetParameterResolved("save_success_to", false, "").Trim();

            string rJobId = _engine.GetVariable<string>("r_job_id", "");

            // This check runs before the try block, so a missing id never reaches the client;
            // jobId is replaced by rJobId only later, inside the try.
            if (string.IsNullOrEmpty(jobId) && string.IsNullOrEmpty(rJobId))
            {
                _logger.LogError("Job id and/or key not available.");

                if (reportFinding)
                {
                    _engine.Reporting.AddFinding(action, null, null,
                        "Could not get job progress!", false, false, false, "Job Id not provided.");
                }

                if (!string.IsNullOrEmpty(saveSuccessTo))
                {
                    _engine.SetVariable(saveSuccessTo, "false");
                }

                return;
            }

            try
            {
                // The client is built with user id 0, not with the workflow's r_user_id; this
                // action takes no user parameters.
                var imsClient = _engine.GetJobManagementServicesClient(0);

                if (string.IsNullOrEmpty(jobId))
                {
                    jobId = rJobId;
                }

                // The result is stored unchanged in save_to when that name is given; without it,
                // the progress is fetched but not kept.
                var result = imsClient.GetJobProgress(jobId);

                if (!string.IsNullOrEmpty(saveTo))
                {
                    _engine.SetVariable(saveTo, result);
                }

                if (!string.IsNullOrEmpty(saveSuccessTo))
                {
                    _engine.SetVariable(saveSuccessTo, "true");
                }
            }
            catch (Exception e)
            {
                _logger.LogError(e, "Could not get job progress for job {0}", jobId);

                // This finding text differs from the early-return one and carries the exception
                // message as its detail.
                if (reportFinding)
                {
                    _engine.Reporting.AddFinding(action, null, null,
                        "Could not get progress from job " + jobId, false, false, false, e.Message);
                }

                if (!string.IsNullOrEmpty(saveSuccessTo))
                {
                    _engine.SetVariable(saveSuccessTo, "false");
                }
            }
        }
    }
}
