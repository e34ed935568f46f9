/*
 * Gives parameter key strings as public constants, so code can name each key by symbol instead of
 * a literal. Every value is lower-case snake_case, and nearly all spell their constant's name with
 * underscores between words, including a leading letter such as P or R.
 */
namespace Zalvavia.Workflow.Extension.JobHandling
{
    /// <summary>
    /// Each member is a public const, so assemblies that use one take its string when they are
    /// built; after a value changes they must be rebuilt or they keep the old one.
    /// </summary>
    public static class ParameterNames
    {
        public const string Text = "text";
        /// <summary>
        /// The five save keys below are separate strings that differ only in their middle word,
        /// with save_to having none.
        /// </summary>
        public const string SaveResultTo = "save_result_to";
        public const string SaveValueTo = "save_value_to";
        public const string SaveTo = "save_to";
        public const string SaveErrorTo = "save_error_to";
        public const string SaveSuccessTo = "save_success_to";
        public const string Key = "key";
        public const string LogIncluded = "log_included";
        /// <summary>
        /// The skip and take counts share the log_ prefix with log_included but are independent
        /// keys.
        /// </summary>
        public const string LogSkipCount = "log_skip_count";
        public const string LogTakeCount = "log_take_count";
        public const string ReportFinding = "report_finding";
        public const string ReportError = "report_error";
        /// <summary>
        /// The date range bounds, format and culture keys share the date_ prefix, while Culture
        /// below is a separate key with no prefix.
        /// </summary>
        public const string DateFrom = "date_from";
        public const string DateTo = "date_to";
        public const string DateFormat = "date_format";
        public const string DateCulture = "date_culture";
        public const string Culture = "culture";
        public const string SortBy = "sort_by";
        public const string SortMode = "sort_mode";
        public const string Format = "format";
        public const string SaveDetailsToVar = "save_details_to_var";
        public const string SaveDetailsToFile = "save_details_to_file";
        public const string Data = "data";
        public const string IncludeJobSettings = "include_job_settings";
        /// <summary>
        /// This value has a double underscore after job, unlike the single one the constant's name
        /// suggests.
        /// </summary>
        public const string JobNameOrApplicationPath = "job__name_or_application_path";
        /// <summary>
        /// Job_Profile and JobProfile hold different strings, job__profile and job_profile, so one
        /// cannot stand in for the other.
        /// </summary>
        public const string Job_Profile = "job__profile";
        public const string JobAlternativeRootFolder = "job_alternative_root_folder";
        public const string JobApplicationPool = "job_application_pool";
        public const string JobApplicationPoolPath = "job_application_pool_path";
        public const string JobApplicationPoolUrl = "job_application_pool_url";
        public const string JobApplicationFolderRelative = "job_application_folder_relative";
        public const string JobComment = "job_comment";
        public const string JobCulture = "job_culture";
        public const string JobDescriptionComment = "job_description_comment";
        public const string JobId = "job_id";
        public const string JobInitialSequence = "job_initial_sequence";
        public const string JobIsScheduled = "job_is_scheduled";
        public const string JobMaxThreads = "job_max_threads";
        public const string JobOmitDatetimeReportSubfolder = "job_omit_datetime_report_subfolder";
        public const string JobOwner = "job_owner";
        public const string JobPriority = "job_priority";
        public const string JobProfile = "job_profile";
        public const string JobReportCompress = "job_report_compress";
        public const string JobReportPath = "job_report_path";
        public const string JobReportUrl = "job_report_url";
        public const string JobResults = "job_results";
        public const string JobRunAsUser = "job_run_as_user";
        public const string JobRunAsUserId = "job_run_as_user_id";
        public const string JobSchedule = "job_schedule";
        public const string JobScriptWhenAborted = "job_script_when_aborted";
        public const string JobStartAt = "job_start_at";
        public const string JobStatus = "job_status";
        public const string JobType = "job_type";
        public const string PReportBrandingText = "p_report_branding_text";
        public const string PReportDescription = "p_report_description";
        public const string PReportShowUser = "p_report_show_user";
        public const string PReportTitle = "p_report_title";
        public const string SaveJobCountToVar = "save_job_count_to_var";
        /// <summary>
        /// Here jobids is written as one word and var comes last; VarSaveJobidTo further down puts
        /// var first and uses the singular.
        /// </summary>
        public const string SaveJobidsToVar = "save_jobids_to_var";
        public const string SuppressParentId = "suppress_parent_id";
        public const string UseMaxJobsLimit = "use_max_jobs_limit";
        public const string VariableName = "variable_name";
        public const string ServiceInstance = "service_instance";
        public const string JobUseBaselineOptimization = "job_use_baseline_optimization";
        /// <summary>
        /// The R prefix of the name stays in the value as r_.
        /// </summary>
        public const string RBaselineOptimizationEnabled = "r_baseline_optimization_enabled";
        public const string User = "user";
        public const string UserId = "user_id";
        public const string UserName = "user_name";
        public const string VarSaveErrorTo = "var_save_error_to";
        public const string RKeepRawXmlReports = "r_keep_raw_xml_reports";
        public const string VarSaveJobidTo = "var_save_jobid_to";
        public const string VarSaveSuccessTo = "var_save_success_to";
        /// <summary>
        /// ReportErrors, plural, is a different string from ReportError above.
        /// </summary>
        public const string ReportErrors = "report_errors";
        public const string EventCode = "event_code";
        public const string EventText = "event_text";
        public const string ProgressMessage = "progress_message";
        public const string IsAppend = "is_append";
        public const string Value = "value";
        /// <summary>
        /// This is the last key; as with all the others, only the string is defined here, with no
        /// type or default attached.
        /// </summary>
        public const string MessageIsText = "message_is_text";
    }
}
