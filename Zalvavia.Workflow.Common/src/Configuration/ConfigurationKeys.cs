/*
 * Defines the string keys that name configuration settings, plus one configuration folder name, as
 * constants with no behaviour of their own. The string value, not the identifier, is what has to
 * match stored data, and several identifiers differ from their value, such as CopyZipToAppFolder
 * for config_key_report_copyziptoapp. Some settings have a current and a legacy key kept as
 * separate constants. The members ending in Prefix name the start of a family of keys rather than
 * one key.
 */
namespace Zalvavia.Workflow.Common.Configuration;

/// <summary>Folder names for configuration data.</summary>
public static class ConfigurationFolders
{
    /// <summary>
    /// This folder name is kept apart from the setting keys in ConfigurationKeys, and its value is
    /// capitalised while almost every key is lowercase.
    /// </summary>
    public const string Repositories = "Repositories";
}

public static class ConfigurationKeys
{
    public const string ApplicationPath       = "application";
    public const string Index                 = "index";
    public const string ApplicationFormat     = "app_format";
    public const string Format                = "format";
    public const string Profile               = "profile";
    public const string ProfileBinder         = "binder";
    public const string Report                = "report";
    /// <summary>
    /// These log keys line up by name with the LogFilePath, LogEnabled, LogSeparation,
    /// LogSplitBytes, LogLevel and LogMessageFormat properties of IConfiguration, where
    /// LogSplitBytes is typed int and the rest string or bool.
    /// </summary>
    public const string LogFilePath           = "log";
    public const string LogEnabled            = "log_enabled";
    public const string LogSeparation         = "log_separation";
    public const string LogSplitBytes         = "log_split_bytes";
    public const string LogLevel              = "log_level";
    public const string LogMessageFormat      = "log_message_format";
    public const string WorkflowExtensions    = "workflow_extensions";
    public const string OfflineValidation     = "offline_validation";
    public const string RepeatRestoreAfterInit= "repeat_restore_after_init";
    public const string SecretVariablePrefixes= "secret_variable_prefixes";
    public const string IncludeSecretsInLog   = "include_secrets_in_log";
    public const string ReportPrefix          = "report_prefix";
    public const string OverrideSuccessColor  = "override_success_color";
    /// <summary>
    /// These two values carry a jobhandler_svc_ prefix that no other key here has;
    /// SaveResultsInDatabase also names a bool property on IConfiguration.
    /// </summary>
    public const string PersistenceExcludeList= "jobhandler_svc_persistence_exclude_list";
    public const string SaveResultsInDatabase = "jobhandler_svc_save_results_in_database";
    public const string SerialNumber          = "serial_number";
    public const string UserTimeZoneFallback  = "user_timezone_fallback";
    public const string Culture               = "culture";

    public const string CompressReportsToZip = "report_compress";

    /// <summary>
    /// The value starts with config_key_, unlike its neighbours, so search for the full string when
    /// tracing this setting.
    /// </summary>
    public const string CopyZipToAppFolder = "config_key_report_copyziptoapp";
    public const string KeepXmlReports = "report_keep_xml";

    /// <summary>
    /// Specifies whether the PDF report should be generated.
    /// </summary>
    public const string GeneratePdfReport = "generate_pdf_report";

    public const string CreateDateTimeFolder = "report_create_date_time_folder";
    /// <summary>
    /// NoDateTimeFolder and NoDateTimeFolderLegacy are two distinct strings, so finding one does
    /// not find the other; CreateDateTimeFolder is a third, separate key.
    /// </summary>
    public const string NoDateTimeFolder      = "report_no_date_time_folder";
    public const string NoDateTimeFolderLegacy= "nodatetimefolder";

    public const string InitialSequenceNumber = "initial_sequence_number";
    public const string MaxThreads        = "max_threads";
    /// <summary>
    /// The value is max_cache_count with no mention of PDF, while VariableNames.R_MAX_CACHED_PDF
    /// holds r_int_max_cached_pdf.
    /// </summary>
    public const string MaxPdfCacheCount  = "max_cache_count";
    public const string ShowStepProgressValue = "show_step_progress_value";
    public const string ShowProgressInfo      = "show_progress_info";

    /// <summary>
    /// Only the identifier states the unit; the key string jobworkerconsole_progress_timer says
    /// nothing about milliseconds.
    /// </summary>
    public const string ProgressTimerMilliseconds = "jobworkerconsole_progress_timer";

    public const string StepProgressFrequency = "step_progress_ratio";

    public const string AutoClose = "auto_close";
    public const string AutoCloseLegacy = "autoclose";
    public const string ProfileForAutoDetection = "profile_for_auto_detection";

    public const string UseBaselineOptimization = "use_baseline_optimization";
    public const string PreferExtendedProfiles = "prefer_extended_profiles";

    /// <summary>
    /// Ends in an underscore, so a key such as set_param_name begins with it; CustomSeverityPrefix
    /// has the same form.
    /// </summary>
    public const string CustomParameterPrefix = "set_param_";
    public const string PrintLicenseValues = "print_license_values";
    public const string BatchMode = "batch_mode";
    public const string AutoHide = "autohide";

    /// <summary>
    /// Uses specified folder as root for validated sequence.
    /// The specified folder is used like this: "[specified path]/[sequence full path]"
    /// </summary>
    public const string AltRootFolder = "alt_root_folder"; 
    public const string AlternativeRoot = "alternativeroot";
    public const string ExtendedResults = "extended_results";

    /// <summary>
    /// Unlike CustomSeverityPrefix, the enable and disable prefixes have no trailing underscore, so
    /// a key starting with enable_item may go on with any character.
    /// </summary>
    public const string CustomEnablePrefix = "enable_item";
    public const string CustomDisablePrefix = "disable_item";
    public const string CustomSeverityPrefix = "set_severity_";
    public const string SuppressFinalizationLogMessages = "suppress_finalization_log_messages";
    public const string DeleteTempFilesWhenClosing = "delete_temp_files_when_closing";
    public const string OemClientsFile = "clients_file";
    public const string OemClientId    = "client_id";
    public const string RecentProfiles = "recent_profiles";
    public const string RecentApplications = "recent_apps";
    public const string RecentLists = "recent_batchlists";

    public const string MaxParallel = "max_parallel_validations_in_batch_processing";
    public const string PromptBeforeStartingTriggeredProfile = "prompt_before_starting_triggered_profile";

    public const string UseAutoDetection = "use_auto_detection";

    public const string AutoDetectionMode       = "auto_detection_mode";
    /// <summary>
    /// IConfiguration exposes a property of the same name, typed as the ConfigurationUpdateMode
    /// enum with the names Manual, Automatic, Disabled, Forced and Off.
    /// </summary>
    public const string ConfigurationUpdateMode = "configuration_update_mode";

    /// <summary>
    /// All proxy settings share the proxy_ prefix, so the whole group can be picked out of Settings
    /// by that start.
    /// </summary>
    public const string ProxyUrl               = "proxy_url";
    public const string ProxyDomain            = "proxy_domain";
    public const string ProxyUser              = "proxy_user";
    public const string ProxyPassword          = "proxy_password";
    public const string ProxyPasswordCertStore = "proxy_password_cert_store";
    public const string ProxyEncryptPassword   = "proxy_encrypt_password";
    public const string ProxyBypass            = "proxy_bypass";
    public const string ProxyShowDialogOnStart = "proxy_show_dialog_on_start";
    public const string ProxyUseDefaultCredentials = "proxy_use_default_credentials";

    public const string DeleteUserConfiguration = "delete_user_config";
    /// <summary>
    /// This is the only key here with uppercase letters, so whether it matches a lowercase spelling
    /// depends on the comparer the lookup uses.
    /// </summary>
    public const string WorkstationQuickBarSettings = "workS_quickBarSettings";
    public const string AllowedBrowsers             = "allowed_browsers";

    public const string UseOriginalAppPathInReport = "use_original_app_path_in_report";
}
