/*
 * Lists the snake_case names under which actions look up their parameters. WhoCalledMeAction both
 * advertises three of them in its Parameters set and passes the same constants to
 * GetParameterResolved, so one constant serves both uses. A renamed value changes the key that
 * lookups match, while the constant's name stays the same.
 */
namespace Zalvavia.Workflow.Extension.Internal
{
    /// <summary>
    /// Every value here is distinct, and each is the constant's name written in snake_case, so a
    /// new entry should follow the same pattern.
    /// </summary>
    public static class ParameterNames
    {
        /// <summary>
        /// Kept in alphabetical order by constant name, which makes a duplicate value easy to spot
        /// when adding entries.
        /// </summary>
        public const string ActionIndex = "action_index";
        public const string ActivityGuid = "activity_guid";
        public const string ActivityId = "activity_id";
        public const string ActivityName = "activity_name";
        public const string ActivityPath = "activity_path";
        public const string ActualVersion = "actual_version";
        public const string AnchorLower = "anchor_lower";
        public const string AnchorUpper = "anchor_upper";
        public const string ApplicationName = "application_name";
        public const string ApplicationSequence = "application_sequence";
        public const string AsInfo = "as_info";
        /// <summary>
        /// Ends in a digit, so its value carries an underscore before the 1.
        /// </summary>
        public const string Attribute1 = "attribute_1";
        public const string BorderTop = "border_top";
        public const string Concat = "concat";
        public const string ContextIdentifier = "context_identifier";
        public const string CreateSubfolder = "create_subfolder";
        public const string Culture = "culture";
        public const string DefaultValue = "default_value";
        public const string DeleteLogFile = "delete_log_file";
        public const string DeleteOrgLocation = "delete_org_location";
        public const string EnableEngineProgress = "enable_engine_progress";
        public const string EnableLog = "enable_log";
        public const string Encoding = "encoding";
        public const string ExcludeLatestReport = "exclude_latest_report";
        public const string ExpectedVersion = "expected_version";
        public const string File = "file";
        public const string Finding = "finding";
        public const string FindingsCounterUpdate = "findings_counter_update";
        public const string FromXml = "from_xml";
        public const string FullDetails = "full_details";
        public const string GeneratePdfReport = "generate_pdf_report";
        public const string GroupId = "group_id";
        public const string Header = "header";
        /// <summary>
        /// Written with a lower-case n, which gives the value i18n rather than i18_n.
        /// </summary>
        public const string I18n = "i18n";
        public const string IgnoreConditions = "ignore_conditions";
        public const string IncludeReportsBefore = "include_reports_before";
        public const string IsAbort = "is_abort";
        public const string IsAdvancedMode = "is_advanced_mode";
        public const string IsEnabled = "is_enabled";
        public const string IsError = "is_error";
        public const string IsExpanded = "is_expanded";
        public const string IsVisible = "is_visible";
        public const string Item = "item";
        public const string ItemGuid = "item_guid";
        public const string JobDescription = "job_description";
        public const string JobId = "job_id";
        public const string KeepNewLocation = "keep_new_location";
        public const string KeepReports = "keep_reports";
        public const string KeepXml = "keep_xml";
        public const string LogErrors = "log_errors";
        public const string MetaId = "meta_id";
        public const string NewLogFile = "new_log_file";
        public const string OverwriteExistingStream = "overwrite_existing_stream";
        public const string PanelId = "panel_id";
        public const string ParamName = "param_name";
        public const string ParentPanelId = "parent_panel_id";
        /// <summary>
        /// Distinct from File, ResxPath and the Save*To entries; only the exact string matches
        /// during a lookup.
        /// </summary>
        public const string Path = "path";
        public const string Profile = "profile";
        public const string ProgressPercent = "progress_percent";
        public const string ProgressStepPercent = "progress_step_percent";
        public const string ProgressStepText = "progress_step_text";
        public const string ProgressText = "progress_text";
        public const string RedirectOutput = "redirect_output";
        public const string Relation = "relation";
        /// <summary>
        /// Differs from ReportErrors by one letter; a parameter set under one of these keys is not
        /// found under the other.
        /// </summary>
        public const string ReportError = "report_error";
        public const string ReportErrors = "report_errors";
        public const string ReportName = "report_name";
        public const string ResourceName = "resource_name";
        public const string ResxPath = "resx_path";
        public const string RuleGuid = "rule_guid";
        /// <summary>
        /// SaveErrorTo and SaveErrorsTo are separate keys, and so are SaveResultTo,
        /// SaveResultsToFile and SaveResultsToVar further down.
        /// </summary>
        public const string SaveErrorTo = "save_error_to";
        public const string SaveErrorsTo = "save_errors_to";
        public const string SaveFullPathTo = "save_full_path_to";
        /// <summary>
        /// SaveProcessIdTo, SaveProcessNameTo and SaveProcessPathTo are the three keys that
        /// WhoCalledMeAction reads; each names the variable that receives one property of the
        /// parent process.
        /// </summary>
        public const string SaveProcessIdTo = "save_process_id_to";
        public const string SaveProcessNameTo = "save_process_name_to";
        public const string SaveProcessPathTo = "save_process_path_to";
        public const string SaveReportToFile = "save_report_to_file";
        public const string SaveReportToVar = "save_report_to_var";
        public const string SaveResultTo = "save_result_to";
        public const string SaveResultsToFile = "save_results_to_file";
        public const string SaveResultsToVar = "save_results_to_var";
        public const string SaveSuccessTo = "save_success_to";
        /// <summary>
        /// SaveToFile, SaveToVar and SaveToVariable have three different values, so an action reads
        /// only the spelling it asks for.
        /// </summary>
        public const string SaveToFile = "save_to_file";
        public const string SaveToVar = "save_to_var";
        /// <summary>
        /// Longest of the three save-to spellings; its value is save_to_variable, not save_to_var.
        /// </summary>
        public const string SaveToVariable = "save_to_variable";
        public const string Scope = "scope";
        public const string SecondsToWait = "seconds_to_wait";
        public const string SectionId = "section_id";
        public const string Separator = "separator";
        public const string SettingKey = "setting_key";
        public const string Severity = "severity";
        public const string ShowInReport = "show_in_report";
        public const string Signal = "signal";
        public const string StreamName = "stream_name";
        public const string StreamValue = "stream_value";
        public const string StreamValueFile = "stream_value_file";
        public const string Subject = "subject";
        public const string Text = "text";
        public const string Title = "title";
        /// <summary>
        /// Like the other entries, it is only a name and holds no default for the value it looks
        /// up.
        /// </summary>
        public const string UseIndirection = "use_indirection";
        public const string Value = "value";
        public const string Xpath = "xpath";
        /// <summary>
        /// Last entry in the alphabetical order.
        /// </summary>
        public const string ZipContent = "zip_content";
    }
}
