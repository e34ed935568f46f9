/*
 * Searches jobs through the job management client using filters taken from the action parameters,
 * then publishes the matches in several optional forms. Filters cover description, owner, profile,
 * results, a validated status list, a date range, job types, service instance and a job limit.
 * Matches can be sorted by one setting, then counted, joined into a comma-separated id list, and
 * written out as an XML document of settings with optional log entries. The XML goes to a
 * variable, a file or both. save_success_to is preset to false and set to true only after all
 * outputs are written. Exceptions are logged and can produce a finding and fill save_error_to.
 */
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Models;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Xml;

namespace Zalvavia.Workflow.Extension.JobHandling;

public class SearchJobAction : IWorkflowExtensionAction
{
	private readonly IWorkflowEngine _engine;
	private readonly ILogger<SearchJobAction> _logger;

	public IEnumerable<string> Parameters { get; } = new HashSet<string>
	{
		"save_job_count_to_var",
		"job_owner",
		"job_profile",
		"job_results",
		"job_status",
		"job_description_comment",
		"date_from",
		"date_to",
		"sort_by",
		"sort_mode",
		"format",
		"culture",
		"report_error",
		"save_success_to",
		"save_jobids_to_var",
		"save_details_to_var",
		"save_details_to_file",
		"save_error_to",
		"use_max_jobs_limit",
		"log_included",
		"log_skip_count",
		"log_take_count",
		"job_type",
		"service_instance"
	};

	public SearchJobAction(IWorkflowEngine engine, ILogger<SearchJobAction> logger)
	{
		_engine = engine;
		_logger = logger;
	}

	public string Id => ActionIds.SearchJob.ToString();

	public string Category => "Internal";

	public string Subject => "Job Control";

	public string Name => "Search Job";

	public string LicenseKey => "General";


	public void Execute(IWorkflowAction action, IActionParameters parameters)
	{
		string jobComment = parameters.GetParameterResolved("job_description_comment");
		string jobOwner = parameters.GetParameterResolved("job_owner");
		string jobProfile = parameters.GetParameterResolved("job_profile");
		string jobStatus = parameters.GetParameterResolved("job_status");
		string jobResults = parameters.GetParameterResolved("job_results");
		bool reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", escape: false, "false"));
		string? useMaxJobsLimit = parameters.GetParameterResolved("use_max_jobs_limit");
		string? strSaveToErrorVar = parameters.GetParameterResolved("save_error_to").Trim();
		string strSaveSuccessTo = parameters.GetParameterResolved("save_success_to").Trim();
		string strSaveToVar = parameters.GetParameterResolved("save_jobids_to_var").Trim();
		string strSaveJobCountTo = parameters.GetParameterResolved("save_job_count_to_var").Trim();
		string strSaveDetailsToVar = parameters.GetParameterResolved("save_details_to_var").Trim();
		string strSaveDetailsToFile = parameters.GetParameterResolved("save_details_to_file").Trim();
		string strDateFrom = parameters.GetParameterResolved("date_from", escape: false).Trim();
		string strDateTo = parameters.GetParameterResolved("date_to", escape: false).Trim();
		string strSortBy = parameters.GetParameterResolved("sort_by").Trim();
		string strSortMode = parameters.GetParameterResolved("sort_mode").Trim();
		string strDateFrmt = parameters.GetParameterResolved("format").Trim();
		string strCulture = parameters.GetParameterResolved("culture").Trim();
		bool logIncluded = _engine.BoolFromString(parameters.GetParameterResolved("log_included", escape: false, "false"));
		string? logSkipCount = parameters.GetParameterResolved("log_skip_count");
		string? logTakeCount = parameters.GetParameterResolved("log_take_count");
		string jobType = parameters.GetParameterResolved("job_type", escape: false, string.Empty).Trim();
		string? serviceInstance = parameters.GetParameterResolved("service_instance", escape: false, string.Empty).Trim();
		// An unparsable or null skip count falls back to 0, because int.Parse throws and the bare
		// catch absorbs it. The take count falls back to 100 the same way.
		int logCount;
		try
		{
			logCount = int.Parse(logSkipCount);
		}
		catch
		{
			logCount = 0;
		}

		int logTake;
		try
		{
			logTake = int.Parse(logTakeCount);
		}
		catch
		{
			logTake = 100;
		}

		// Job types are separated by '|' and empty pieces are dropped: "a||b" gives ["a","b"], and
		// an empty value gives an empty array.
		string[] strJobType = jobType.Split(new char[1] { '|' }, StringSplitOptions.RemoveEmptyEntries);
		if (!string.IsNullOrEmpty(strSaveSuccessTo))
		{
			_engine.SetVariable(strSaveSuccessTo, "false");
		}

		try
		{
			IJobManagementServicesClient client = _engine.GetJobManagementServicesClient(0);
			// Only non-empty filters are added, so an omitted parameter puts no constraint under
			// its key.
			Dictionary<string, string> values = new Dictionary<string, string>();
			List<string> statuses = new List<string>();
			if (!string.IsNullOrEmpty(jobComment))
			{
				values.Add("description", jobComment);
			}

			if (!string.IsNullOrEmpty(jobOwner))
			{
				values.Add("user", jobOwner);
			}

			if (!string.IsNullOrEmpty(jobProfile))
			{
				values.Add("profile", jobProfile);
			}

			if (!string.IsNullOrEmpty(jobResults))
			{
				values.Add("results", jobResults);
			}

			// An empty status or "*" leaves the list empty, meaning no status filter. Otherwise
			// the value is lowercased and split on commas, and each part must be one of the seven
			// known statuses. For "Pending,Done", "pending" is kept and "done" goes to
			// HandleError, and the method returns without searching.
			if (!string.IsNullOrEmpty(jobStatus) && !jobStatus.Equals("*"))
			{
				jobStatus = jobStatus.ToLower();
				string[] strStatuses = jobStatus.Split(new char[1] { ',' }, StringSplitOptions.RemoveEmptyEntries);
				foreach (string strTemp in strStatuses)
				{
					switch (strTemp)
					{
						case "pending":
						case "completed":
						case "infeasible":
						case "aborted":
						case "faulted":
						case "executing":
						case "suspended":
							statuses.Add(strTemp);
							break;
						default:
							_engine.HandleError(action, strSaveSuccessTo, strSaveToErrorVar, reportError, string.Empty, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_job_management_error_invalid_job_status", "Filter uses unknown status '{0}'.", new string[1] { strTemp }));
							return;
					}
				}
			}

			// Date strings are parsed with this format and culture. They default to the engine's
			// date-time format and en-US.
			if (string.IsNullOrEmpty(strDateFrmt))
			{
				strDateFrmt = _engine.GetDefaultDateTimeFormat();
			}

			if (string.IsNullOrEmpty(strCulture))
			{
				strCulture = "en-US";
			}

			// A missing bound stays at MinValue or MaxValue, so the range is open on that side.
			// ParseExact throws on a mismatch, which lands in the catch.
			DateTimeOffset dateFrom = DateTimeOffset.MinValue;
			DateTimeOffset dateTo = DateTimeOffset.MaxValue;
			if (!string.IsNullOrEmpty(strDateFrom))
			{
				dateFrom = DateTimeOffset.ParseExact(strDateFrom, strDateFrmt, new CultureInfo(strCulture));
			}

			if (!string.IsNullOrEmpty(strDateTo))
			{
				dateTo = DateTimeOffset.ParseExact(strDateTo, strDateFrmt, new CultureInfo(strCulture));
			}

			// use_max_jobs_limit accepts a number or a boolean. "50" gives 50, "true" (any case)
			// gives the configured jobhandler_svc_max_jobs_returned (101 when not set), and
			// "false", empty or other text gives null.
			int? maxJobsReturned;
			if (int.TryParse(useMaxJobsLimit, out var parsedLimit))
			{
				maxJobsReturned = parsedLimit;
			}
			else
			{
				maxJobsReturned = null;
				if (bool.TryParse(useMaxJobsLimit, out var useLimit) && useLimit)
				{
					maxJobsReturned = _engine.Config.Get("jobhandler_svc_max_jobs_returned", 101);
				}
			}

			// With sort_by set, jobs are ordered by that setting's value compared as strings,
			// descending only when sort_mode is "desc" in any case. A job lacking that setting
			// makes the indexer throw, and the search fails into the catch.
			Dictionary<string, Dictionary<string, string>> matchJobs = ((!string.IsNullOrEmpty(strSortBy)) ? ((!(strSortMode.ToLower() == "desc")) ? client.GetJobs(dateFrom, dateTo, values, statuses, maxJobsReturned, strJobType, serviceInstance).OrderBy(key => key.Value[strSortBy]).ToDictionary(x => x.Key, x => x.Value) : client.GetJobs(dateFrom, dateTo, values, statuses, maxJobsReturned, strJobType, serviceInstance).OrderByDescending(key => key.Value[strSortBy]).ToDictionary(x => x.Key, x => x.Value)) : client.GetJobs(dateFrom, dateTo, values, statuses, maxJobsReturned, strJobType, serviceInstance));
			string jobIdRangeStr = "";
			XmlDocument xmlDoc = new XmlDocument();
			xmlDoc.AppendChild(xmlDoc.Child("jobs", ""));
			int jobCount = 0;
			// jobCount counts every match, whatever outputs are requested.
			foreach (KeyValuePair<string, Dictionary<string, string>> job in matchJobs)
			{
				jobCount++;
				if (!string.IsNullOrEmpty(strSaveToVar))
				{
					jobIdRangeStr = jobIdRangeStr + job.Key + ",";
				}

				// The per-job XML, including any log fetch, is built only when a details variable
				// or file is requested. The id list and count need no XML.
				if (string.IsNullOrEmpty(strSaveDetailsToFile) && string.IsNullOrEmpty(strSaveDetailsToVar))
				{
					continue;
				}

				XmlNode? jobNode = xmlDoc?.DocumentElement?.AppendChild(xmlDoc.Child("job", "", xmlDoc.Attr("id", job.Key)));
				foreach (KeyValuePair<string, string> jobData in job.Value)
				{
					jobNode?.AppendChild(xmlDoc.Child("setting", jobData.Value, xmlDoc.Attr("name", jobData.Key)));
				}

				if (!logIncluded)
				{
					continue;
				}

				// Log entries are fetched per job with the "en" language and the skip/take values.
				// A failure appending LogError or LogMessage is logged at information level and
				// skipped, so one bad entry does not stop the search.
				foreach (JobLogEntry logEntryData in client.GetJobLog(job.Key, "en", logCount, logTake))
				{
					try
					{
						jobNode?.AppendChild(xmlDoc.Child("LogError", logEntryData.Error));
					}
					catch
					{
						_logger.LogInformation("Could not get LogError from activity engine Job");
					}

					try
					{
						jobNode?.AppendChild(xmlDoc.Child("LogMessage", logEntryData.Message));
					}
					catch
					{
						_logger.LogInformation("Could not get LogMessage from activity engine Job");
					}
				}
			}

			// Removes the separator added after the last id: "12,15," becomes "12,15". With no
			// matches the value stays empty.
			if (jobIdRangeStr.EndsWith(","))
			{
				jobIdRangeStr = jobIdRangeStr.Substring(0, jobIdRangeStr.Length - 1);
			}

			if (!string.IsNullOrEmpty(strSaveDetailsToVar))
			{
				_engine.SetVariableWithIndirection(strSaveDetailsToVar, xmlDoc.OuterXml);
			}

			if (!string.IsNullOrEmpty(strSaveDetailsToFile))
			{
				xmlDoc.Save(strSaveDetailsToFile);
			}

			if (!string.IsNullOrEmpty(strSaveToVar))
			{
				_engine.SetVariable(strSaveToVar, jobIdRangeStr);
			}

			if (!string.IsNullOrEmpty(strSaveJobCountTo))
			{
				_engine.SetVariable(strSaveJobCountTo, jobCount);
			}

			// Reached only after every requested output is written, so true means the whole action
			// completed.
			if (!string.IsNullOrEmpty(strSaveSuccessTo))
			{
				_engine.SetVariable(strSaveSuccessTo, "true");
			}
		}
		catch (Exception ex)
		{
			// The success flag keeps the false set earlier; the exception message goes to
			// save_error_to when it is named.
			_logger.LogError(ex, ex.Message);
			if (reportError)
			{
				_engine.Reporting.AddFinding(action, null, null, "Could not search for jobs", overrideActivitySubject: false, useRawText: false, allowDuplicates: false, ex.Message);
			}

			if (!string.IsNullOrEmpty(strSaveToErrorVar))
			{
				_engine.SetVariable(strSaveToErrorVar, ex.Message);
			}
		}
	}
}
