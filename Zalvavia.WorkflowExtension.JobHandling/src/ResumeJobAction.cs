/*
 * Resumes a suspended job through the engine's job management client, optionally rewriting job
 * variables in the job's snapshot files first. Execute resolves the job id (falling back to the
 * r_job_id variable), user and resume data. It then gathers every p_ or r_ parameter, locates the
 * job's report directory and hands both to UpdateSnapshotData. The job is resumed only when that
 * update succeeds or there was nothing to update. The save_success_to variable is set to false
 * before any work and becomes true only after ResumeJob returns; every failure ends in the outer
 * catch, which logs it and can add a finding.
 */
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Zalvavia.Workflow.Extension.JobHandling;

public class ResumeJobAction : IWorkflowExtensionAction
{
	private readonly IWorkflowEngine _engine;
	private readonly ILogger<ResumeJobAction> _logger;


	/// <summary>
	/// Only the fixed parameters are listed here, but Execute also reads any parameter whose name
	/// starts with p_ or r_ from parameters.Names.
	/// </summary>
	public IEnumerable<string> Parameters { get; } = new HashSet<string>
	{
		"job_id",
		"user_name",
		"user_id",
		"data",
		"report_finding",
		"save_success_to"
	};

	public ResumeJobAction(IWorkflowEngine engine, ILogger<ResumeJobAction> logger)
	{
		_engine = engine;
		_logger = logger;
	}

	public string Id => ActionIds.ResumeJob.ToString();

	public string Category => "Internal";

	public string Subject => "Job Control";

	public string Name => "Resume Job";

	public string LicenseKey => "General";


	public void Execute(IWorkflowAction action, IActionParameters parameters)
	{
		string jobId = parameters.GetParameterResolved("job_id");
		string userId = parameters.GetParameterResolved("user_id");
		string username = parameters.GetParameterResolved("user_name");
		string data = parameters.GetParameterResolved("data");
		bool reportFinding = _engine.BoolFromString(parameters.GetParameterResolved("report_finding"));
		string? saveSuccessTo = parameters.GetParameterResolved("save_success_to").Trim();
		// Read up front so it can replace an empty job_id later; the empty default means the job
		// id can still end up empty.
		string runtimeJobId = _engine.GetVariable("r_job_id", "");
		if (string.IsNullOrEmpty(username))
		{
			username = _engine.GetVariable("r_user_name", "");
		}

		// A user_id that does not parse becomes null rather than failing: "42" gives 42, while ""
		// or "abc" gives null for the client call.
		int? userIdInt;
		if (!int.TryParse(userId, out var parsedUserId))
		{
			int? noUserId = null;
			userIdInt = noUserId;
		}
		else
		{
			userIdInt = parsedUserId;
		}

		// Presetting false means every path that does not reach ResumeJob leaves the flag false.
		if (!string.IsNullOrEmpty(saveSuccessTo))
		{
			_engine.SetVariable(saveSuccessTo, "false");
		}

		try
		{
			IJobManagementServicesClient client = _engine.GetJobManagementServicesClient(userIdInt, username);
			if (string.IsNullOrEmpty(jobId))
			{
				jobId = runtimeJobId;
			}

			Dictionary<string, string> updates = new Dictionary<string, string>();
			string? reportLocation;
			// Values are resolved with escape: false, so they are stored as resolved.
			// Dictionary.Add throws on a repeated name, and that exception ends in the outer catch
			// without resuming.
			foreach (string name in parameters.Names)
			{
				if (!name.StartsWith("p_") && !name.StartsWith("r_"))
				{
					continue;
				}
				string value = parameters.GetParameterResolved(name, escape: false);
				updates.Add(name, value);
			}

			// Starting at true lets a call with no p_ or r_ parameters resume without touching any
			// snapshot file.
			bool snapshotUpdated = true;
			if (updates.Count > 0)
			{
				try
				{
					Dictionary<string, string> jobDetails = client.GetJob(jobId);
					// The report directory is derived by swapping the _report_pool_url text in
					// _report_file for the report value and then taking the directory part. For
					// example, "POOL/7/r.xml" with pool "POOL" and report "D:\rep" becomes
					// "D:\rep/7/r.xml", giving directory "D:\rep/7".
					reportLocation = jobDetails["_report_file"];
					reportLocation = reportLocation?.Replace(jobDetails["_report_pool_url"], jobDetails["report"]);
					reportLocation = Path.GetDirectoryName(reportLocation);
				}
				catch (Exception ex)
				{
					_logger.LogError(ex, "Could not get report location for job {0}", new object[1] { jobId });
					// With an empty location, Path.Combine yields bare file names resolved against
					// the working directory, so the later load usually fails and the resume is
					// refused.
					reportLocation = "";
				}

				snapshotUpdated = UpdateSnapshotData(reportLocation, updates);
			}

			// Throwing here sends the refusal through the same catch as other failures, so
			// logging, the finding and the false flag stay in one place.
			if (snapshotUpdated)
			{
				client.ResumeJob(jobId, data);
				if (!string.IsNullOrEmpty(saveSuccessTo))
				{
					_engine.SetVariable(saveSuccessTo, "true");
				}
			}
			else
			{
				throw new Exception("Could not set variables in snapshot data before resuming the job.");
			}
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Could not resume job {0}. ", new object[1] { jobId });
			if (reportFinding)
			{
				_engine.Reporting.AddFinding(action, null, null, "Could not resume job " + jobId + ".", overrideActivitySubject: false, useRawText: false, allowDuplicates: false, ex.Message);
			}

			if (!string.IsNullOrEmpty(saveSuccessTo))
			{
				_engine.SetVariable(saveSuccessTo, "false");
			}
		}
	}

	/// <summary>
	/// Loads RuntimeVariables.xml and ProfileVariables.xml from the directory, routes r_ keys to
	/// the runtime file and all other keys to the profile file, then saves both. It returns false
	/// on any exception. Neither file is written when loading or editing fails. If the first save
	/// succeeds and the second fails, the runtime file is already changed even though false is
	/// returned.
	/// </summary>
	private bool UpdateSnapshotData(string reportLocation, Dictionary<string, string> jobSettingsNew)
	{
		XmlDocument runtimeDocument = new XmlDocument();
		XmlDocument profileDocument = new XmlDocument();
		try
		{
			string runtimePath = Path.Combine(reportLocation, "RuntimeVariables.xml");
			string profilePath = Path.Combine(reportLocation, "ProfileVariables.xml");
			runtimeDocument.Load(runtimePath);
			profileDocument.Load(profilePath);
			foreach (KeyValuePair<string, string> item in jobSettingsNew)
			{
				if (item.Key.StartsWith("r_"))
				{
					// SelectSingleNode removes only the first matching variable element. A fresh
					// variable element holding a string child with the new value is then appended
					// under the document element, so the variable moves to the end of the file.
					XmlNode? runtimeNode = runtimeDocument?.SelectSingleNode("//variable[@name='" + item.Key + "']");
					runtimeNode?.ParentNode?.RemoveChild(runtimeNode);
					runtimeNode = runtimeDocument?.DocumentElement?.AppendChild(runtimeDocument.Child("variable", "", runtimeDocument.Attr("name", item.Key)));
					runtimeNode?.AppendChild(runtimeDocument.Child("string", item.Value));
					continue;
				}
				XmlNode? profileNode = profileDocument?.SelectSingleNode("//variable[@name='" + item.Key + "']");
				profileNode?.ParentNode?.RemoveChild(profileNode);
				profileNode = profileDocument?.DocumentElement?.AppendChild(profileDocument.Child("variable", "", profileDocument.Attr("name", item.Key)));
				profileNode?.AppendChild(profileDocument.Child("string", item.Value));
			}

			runtimeDocument?.Save(runtimePath);
			profileDocument?.Save(profilePath);
		}
		catch (Exception ex)
		{
			_logger.LogError(ex, "Error updating snapshot data. ");
			return false;
		}

		return true;
	}
}
