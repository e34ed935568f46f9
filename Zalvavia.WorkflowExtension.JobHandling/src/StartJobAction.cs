/*
 * Starts a new job, either immediately or on a schedule, through the job management service
 * client. Execute reads the job_ parameters and returns early when no profile is given. It then
 * resolves a run-as user, falling back to the current workflow user, and builds a string
 * dictionary request. When the current job can be fetched, that parent job's report pool is
 * borrowed if none is set. Other action parameters outside the job_, var_ and report_ prefixes are
 * copied into the request as well. Without a schedule or start time it calls AddJob; otherwise it
 * calls AddScheduledJob. The returned reference id and a success flag go into optional workflow
 * variables, and failures go through the engine's HandleError.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.JobHandling;

public class StartJobAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<StartJobAction> _logger;

    public StartJobAction(IWorkflowEngine engine, ILogger<StartJobAction> logger)
    {
        _engine = engine;
        _logger = logger;
    }

    /// <summary>
    /// Declared parameter names. The pass-through loop in Execute also forwards names outside the
    /// job_, var_ and report_ prefixes, so the r_ and p_ entries here become request keys when they
    /// have a value.
    /// </summary>
    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "r_keep_raw_xml_reports",
        "r_baseline_optimization_enabled",
        "p_report_description",
        "p_report_branding_text",
        "p_report_show_user",
        "p_report_title",
        "job__profile",
        "job__name_or_application_path",
        "job_id",
        "job_run_as_user_id",
        "job_run_as_user",
        "job_omit_datetime_report_subfolder",
        "job_application_pool",
        "job_application_pool_url",
        "job_application_pool_path",
        "job_script_when_aborted",
        "job_comment",
        "report_finding",
        "var_save_jobid_to",
        "var_save_error_to",
        "var_save_success_to",
        "job_culture",
        "job_initial_sequence",
        "job_alternative_root_folder",
        "job_use_baseline_optimization",
        "job_priority",
        "job_max_threads",
        "job_report_path",
        "job_report_url",
        "job_report_compress",
        "job_schedule",
        "job_start_at",
        "suppress_parent_id"
    };

    public string Id
    {
        get { return ActionIds.StartJob.ToString(); }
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
        get { return "Start Job"; }
    }

    public string LicenseKey
    {
        get { return "General"; }
    }

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string profile = parameters.GetParameterResolved("job__profile");
        string application = parameters.GetParameterResolved("job__name_or_application_path");
        string jobId = parameters.GetParameterResolved("job_id");
        string runAsUserId = parameters.GetParameterResolved("job_run_as_user_id");
        string runAsUser = parameters.GetParameterResolved("job_run_as_user");
        bool omitDateTimeReportSubfolder =
            _engine.BoolFromString(
                parameters.GetParameterResolved("job_omit_datetime_report_subfolder", false, "false"));
        string applicationRelative = parameters.GetParameterResolved("job_application_folder_relative");
        string reportCompress = parameters.GetParameterResolved("job_report_compress", false, "false");
        string executeScriptWhenAborted = parameters.GetParameterResolved("job_script_when_aborted");
        string jobComment = parameters.GetParameterResolved("job_comment");
        string culture = parameters.GetParameterResolved("job_culture");
        string initialSequence = parameters.GetParameterResolved("job_initial_sequence");
        string altRootFolder = parameters.GetParameterResolved("job_alternative_root_folder");
        string priority = parameters.GetParameterResolved("job_priority");
        string maxThreads = parameters.GetParameterResolved("job_max_threads");
        // The report pool comes from the job_report_path parameter. When that is empty, the parent
        // job's _report_pool may supply it further down.
        string pool = parameters.GetParameterResolved("job_report_path");
        // Empty defaults for schedule and start time mean that leaving both unset selects the
        // immediate AddJob path.
        string schedule = parameters.GetParameterResolved("job_schedule", false, string.Empty);
        string startAt = parameters.GetParameterResolved("job_start_at", false, string.Empty);
        // When this is true, the new job is not linked to the current one through r_parent_job_id.
        bool suppressParentId = _engine.BoolFromString(parameters.GetParameterResolved("suppress_parent_id", false, string.Empty));
        // Variable names are trimmed, so a whitespace-only entry counts as not given.
        string saveJobIdVar = parameters.GetParameterResolved("var_save_jobid_to").Trim();
        bool reportFinding = _engine.BoolFromString(parameters.GetParameterResolved("report_finding", false, "false"));
        string saveSuccessVariable = parameters.GetParameterResolved("var_save_success_to").Trim();
        string saveErrorVariable = parameters.GetParameterResolved("var_save_error_to").Trim();
        
        // Success is set to "false" first. Every early return and error path therefore leaves it
        // false, and only the end of the try sets it to "true".
        if (!string.IsNullOrEmpty(saveSuccessVariable))
        {
            _engine.SetVariable(saveSuccessVariable, "false");
        }

        // Without a profile nothing is started and no error is raised, and the success variable
        // stays "false".
        if (string.IsNullOrEmpty(profile))
        {
            return;
        }

        try
        {
            // When both run-as values are blank, the job runs as the workflow's current user,
            // taken from r_user_id and r_user_name.
            if (string.IsNullOrEmpty(runAsUserId) && string.IsNullOrEmpty(runAsUser))
            {
                runAsUserId = _engine.GetVariable<string>("r_user_id", "");
                runAsUser = _engine.GetVariable<string>("r_user_name", "");
            }

            // A non-numeric or empty id becomes null, so the client is created from the user name
            // alone.
            int? userId = int.TryParse(runAsUserId, out int userIdValue) ? userIdValue : null;
            IJobManagementServicesClient service = _engine.GetJobManagementServicesClient(userId, runAsUser);

            Dictionary<string, string> req = new();

            // Stays null unless the parent job's settings can be read below.
            Dictionary<string, string> parent_job = null ;

            try
            {
                // The parent job is fetched only when this workflow runs inside a job (r_job_id is
                // set) and r_rest_request_url is empty. A failed lookup is only logged, and the
                // start continues without parent settings.
                if (!string.IsNullOrEmpty(_engine.GetVariable<string>("r_job_id", ""))
                    && string.IsNullOrEmpty(_engine.GetVariable<string>("r_rest_request_url", "")))
                    {
                        parent_job = service.GetJob(_engine.GetVariable<string>("r_job_id", ""));
                    }
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error getting job settings from parent job");
            }

            req.Add("profile", profile);
            // Leading and trailing whitespace is removed from the application value before it is
            // sent.
            application = application.Trim();
            req.Add("application", application);

            // An explicit pool takes precedence; only an empty one inherits the parent's
            // _report_pool.
            if (string.IsNullOrEmpty(pool) && parent_job != null && parent_job.ContainsKey("_report_pool"))
            {
                pool = parent_job["_report_pool"];
            }

            if (!string.IsNullOrEmpty(jobId))
            {
                req.Add("_jobid", jobId);
            }

            if (!string.IsNullOrEmpty(pool))
            {
                req.Add("_report_pool", pool);
            }

            // Culture and comment are always sent, even when empty. Priority and the other
            // optional keys below are added only when non-empty.
            req.Add("culture", culture);
            // Normalised through a bool, so whatever text the engine accepts for report_compress
            // is sent as "True" or "False".
            req.Add("report_compress", _engine.BoolFromString(reportCompress).ToString());

            if (!suppressParentId)
            {
                // This value is empty when the workflow is not running inside a job.
                req.Add("r_parent_job_id", _engine.GetVariable<string>("r_job_id", ""));
            }

            req.Add("_comment", jobComment);

            if (!string.IsNullOrEmpty(priority))
            {
                req.Add("_priority", priority);
            }

            if (!string.IsNullOrEmpty(executeScriptWhenAborted))
            {
                req.Add("_execute_script_when_aborted", executeScriptWhenAborted);
            }

            if (!string.IsNullOrEmpty(initialSequence))
            {
                req.Add("initial_sequence_number", initialSequence);
            }

            if (!string.IsNullOrEmpty(altRootFolder))
            {
                req.Add("alt_root_folder", altRootFolder);
            }

            if (!string.IsNullOrEmpty(applicationRelative))
            {
                req.Add("_app_relative", applicationRelative);
            }

            if (!string.IsNullOrEmpty(maxThreads))
            {
                req.Add("max_threads", maxThreads);
            }

            // The flag is inverted: asking to omit the date-time subfolder sends
            // report_create_date_time_folder as "False".
            req.Add("report_create_date_time_folder", (!omitDateTimeReportSubfolder).ToString());

            // Forwards the remaining action parameters into the request. Names equal to "..." are
            // skipped, as are names starting with job_ (case-sensitive) or with var_ or report_
            // (any case). r_ and p_ parameters are forwarded only when they resolve to a non-empty
            // value; all others are forwarded even when empty. The indexer overwrites, so a
            // forwarded name matching an earlier key replaces that key's value.
            foreach (string name in parameters.Names)
            {
                if ((!name.Equals("...")
                     && !name.StartsWith("job_")
                     && !name.StartsWith("var_", System.StringComparison.InvariantCultureIgnoreCase)
                     && !name.StartsWith("report_", System.StringComparison.InvariantCultureIgnoreCase)))
                {
                    if (name.StartsWith("r_") || name.StartsWith("p_"))
                    {
                        if (string.IsNullOrEmpty(parameters.GetParameterResolved(name)))
                        {
                            continue;
                        }
                    }

                    string value = parameters.GetParameterResolved(name);
                    req[name] = value;
                }
            }

            string jobReferenceId;
            // With neither a schedule nor a start time, the job is added directly and its
            // reference id returned.
            if (string.IsNullOrEmpty(schedule) && string.IsNullOrEmpty(startAt))
            {
                jobReferenceId = service.AddJob(req);
            }
            else
            {
                try
                {
                    // job_start_at must follow the sortable "s" pattern yyyy-MM-ddTHH:mm:ss in
                    // invariant culture. Any other form fails to parse.
                    bool dateWasParsed = DateTimeOffset.TryParseExact
                    (
                        startAt,
                        "s",
                        CultureInfo.InvariantCulture,
                        DateTimeStyles.None,
                        out DateTimeOffset startAtValue
                    );


                    if (dateWasParsed)
                    {
                        // When only a start time is given, it becomes a one-off schedule with the
                        // fields second, minute, hour, day, month, "?" and year. For example,
                        // 08:30:05 on day 15 of month 1 of year Y gives "5 30 8 15 1 ? Y".
                        if (string.IsNullOrWhiteSpace(schedule))
                        {
                            schedule = $"{startAtValue.Second} {startAtValue.Minute} {startAtValue.Hour} {startAtValue.Day} {startAtValue.Month} ? {startAtValue.Year}";
                        }
                    }
                    else if (!string.IsNullOrEmpty(startAt))
                    {
                        // An unparsable non-empty start time aborts through HandleError and does
                        // not fall back to an immediate start. This happens even when a schedule
                        // is also given.
                        _engine.HandleError(action, saveSuccessVariable, saveErrorVariable, reportFinding,
                            "", $"Could not schedule job: The provided job_start_at date (\"{startAt}\") was not in the expected format");
                        return;
                    }

                    // Here _jobid is set even when empty. On the immediate path it is added only
                    // when given.
                    req["_jobid"] = jobId;
                    // The creator recorded on a scheduled job is the run-as user, or the parent
                    // job's _user when no run-as user is known.
                    req["r_ticket_created_by"] = string.IsNullOrEmpty(runAsUser) ? parent_job["_user"] : runAsUser;
                    // The creation time is local time, written in the "s" pattern.
                    req["r_ticket_created_date"] = DateTime.Now.ToString("s");

                    // The parsed start time is passed only when one was given. A schedule without
                    // a start time passes null.
                    jobReferenceId = service.AddScheduledJob(schedule, req, dateWasParsed ? startAtValue : null);
                }
                catch (Exception ex)
                {
                    // Scheduling failures are handled here and then return, so the outer catch
                    // does not report them a second time.
                    _engine.HandleError(action, saveSuccessVariable, saveErrorVariable, reportFinding,
                        "", "Could not schedule job.", ex);
                    return;
                }
            }

            // Reached only after AddJob or AddScheduledJob has returned. The reference id is
            // stored before success is set to "true".
            if (!string.IsNullOrEmpty(saveJobIdVar))
            {
                _engine.SetVariable(saveJobIdVar, jobReferenceId);
            }

            if (!string.IsNullOrEmpty(saveSuccessVariable))
            {
                _engine.SetVariable(saveSuccessVariable, "true");
            }
        }
        catch (Exception ex)
        {
            // Covers failures in creating the client, building the request and calling AddJob.
            // HandleError receives the success and error variable names and the report_finding
            // flag.
            _logger.LogError(ex, "Could not start job");
            _engine.HandleError(action, saveSuccessVariable, saveErrorVariable, reportFinding,
                "", "Could not start job. ", ex);
        }
    }
}
