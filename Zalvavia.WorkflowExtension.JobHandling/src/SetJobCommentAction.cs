/*
 * Sets the comment of one job through the job management client, taking the job id from job_id or,
 * when that is empty, from the r_job_id variable. In append mode the existing comment is read
 * first and the new text is added after it. save_success_to ends up true only when SetComment
 * returns, and false on both the missing-id path and the exception path.
 */
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace Zalvavia.Workflow.Extension.JobHandling;

public class SetJobCommentAction : IWorkflowExtensionAction
{
	private readonly IWorkflowEngine _engine;
	private readonly ILogger<SetJobCommentAction> _logger;

	public IEnumerable<string> Parameters { get; } = new HashSet<string>
	{
		"job_id",
		"text",
		"is_append",
		"report_finding",
		"save_success_to"
	};

	public SetJobCommentAction(IWorkflowEngine engine, ILogger<SetJobCommentAction> logger)
	{
		_engine = engine;
		_logger = logger;
	}

	public string Id => ActionIds.SetJobComment.ToString();

	public string Category => "Internal";

	public string Subject => "Job Control";

	public string Name => "Set Job Comment";

	public string LicenseKey => "General";


	public void Execute(IWorkflowAction action, IActionParameters parameters)
	{
		string jobId = parameters.GetParameterResolved("job_id");
		string text = parameters.GetParameterResolved("text");
		bool isAppend = _engine.BoolFromString(parameters.GetParameterResolved("is_append", escape: false, "false"));
		bool reportFinding = _engine.BoolFromString(parameters.GetParameterResolved("report_finding"));
		string? saveSuccessTo = parameters.GetParameterResolved("save_success_to").Trim();
		string runtimeJobId = _engine.GetVariable("r_job_id", "");
		// With neither id available, the method reports and returns before any client is created.
		if (string.IsNullOrEmpty(jobId) && string.IsNullOrEmpty(runtimeJobId))
		{
			_logger.LogError("Job Id not available.");
			if (reportFinding)
			{
				_engine.Reporting.AddFinding(action, null, null, "Could not set comment!", overrideActivitySubject: false, useRawText: false, allowDuplicates: false, "Job Id not available.");
			}

			if (!string.IsNullOrEmpty(saveSuccessTo))
			{
				_engine.SetVariable(saveSuccessTo, "false");
			}

			return;
		}

		try
		{
			IJobManagementServicesClient client = _engine.GetJobManagementServicesClient(0);
			if (string.IsNullOrEmpty(jobId))
			{
				jobId = runtimeJobId;
			}

			Dictionary<string, string> jobDetails = client.GetJob(jobId);
			// Append joins the texts with no separator: an existing "A" with "B" gives "AB". When
			// the job has no _comment entry, the text replaces the comment even in append mode.
			if (jobDetails.ContainsKey("_comment") && isAppend)
			{
				text = jobDetails["_comment"] + text;
			}

			client.SetComment(jobId, text);
			if (!string.IsNullOrEmpty(saveSuccessTo))
			{
				_engine.SetVariable(saveSuccessTo, "true");
			}
		}
		catch (Exception ex)
		{
			// jobId here is the id actually used, the runtime fallback included, unless the
			// exception came from client creation before the fallback ran.
			if (reportFinding)
			{
				_engine.Reporting.AddFinding(action, null, null, "Could not set comment for job " + jobId, overrideActivitySubject: false, useRawText: false, allowDuplicates: false, ex.Message);
			}

			_logger.LogError(ex, "Could not set comment for job {0}", new object[1] { jobId });
			if (!string.IsNullOrEmpty(saveSuccessTo))
			{
				_engine.SetVariable(saveSuccessTo, "false");
			}
		}
	}
}
