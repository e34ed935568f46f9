/*
 * Holds the string names of engine variables and the prefixes and suffixes used to build or
 * classify them, with no logic. Most values start with the r_ or p_ prefix defined here, and a few
 * bracketed values are composite format strings whose placeholders are filled in before use. The
 * identifier and its string often differ (R_REPORT_COMPRESS_TO_ZIP is r_compress_to_zip), so
 * search by value when tracing where a variable is set or read. Many values are prefixes of one
 * another, which matters to any code that matches names by their start.
 */
using System.Diagnostics.CodeAnalysis;

namespace Zalvavia.Workflow.Common
{
    [SuppressMessage("Design", "CA1052:Static holder types should be Static or NotInheritable")]
    public static class VariableNames
    {
        /// <summary>
        /// ConfigurationKeys.Culture holds the key culture, and this runtime name is that key with
        /// r_ in front, a pattern several R_ names share, e.g. r_max_threads and max_threads.
        /// </summary>
        public const string R_CULTURE = "r_culture";

        /// <summary>
        /// Prefix for profile settings. The prefix 'p' is a legacy prefix and has to stay.
        /// </summary>
        public const string PREFIX_PROFILE_SETTING = "p_";

        /// <summary>
        /// Prefix for workflow engine variables.
        /// </summary>
        public const string PREFIX_RUNTIME_SETTING = "r_";

        /// <summary>
        /// Prefix for Integer format workflow engine variables.
        /// </summary>
        public const string PREFIX_RUNTIME_INT_SETTING = "r_int_";

        /// <summary>
        /// Prefix for Boolean format workflow engine variables.
        /// </summary>
        public const string PREFIX_RUNTIME_BOOL_SETTING = "r_bool_";
        /// <summary>
        /// Unlike the r_ and p_ prefixes this one is bracketed. P_BACKBONE_CHECKSUM begins with the
        /// same text, so string.Format(P_BACKBONE_CHECKSUM, "a", "b") gives [checksum][a]b, which
        /// starts with this prefix.
        /// </summary>
        public const string PREFIX_RUNTIME_CHECKSUM = "[checksum]";

        /// <summary>
        /// No r_ or p_ value in this class contains brackets, so a name ending in this suffix
        /// cannot equal one of them; e.g. p_x plus the suffix gives p_x_[DEFAULT]_.
        /// </summary>
        public const string DefaultPostfix = "_[DEFAULT]_";
        /// <summary>
        /// Colon-separated, e.g. p_x followed by this suffix reads p_x:decrypt.
        /// </summary>
        public const string DecryptPostfix = ":decrypt";
        public const string R_SESSION_ID = "r_session_id";

        public const string R_JOB_ID = "r_job_id";
        public const string R_ENGINE_LISTENER_ID = "r_engine_listener_id";

        public const string R_USER_ID = "r_user_id";
        public const string R_USER_NAME = "r_user_name";
        public const string R_APP_PATH = "r_app_path";
        /// <summary>
        /// Each _BACKSLASH name pairs with a plain one, here R_APP_PATH; the same pairing exists
        /// for the sequence, report, config and profile paths.
        /// </summary>
        public const string R_APP_PATH_BACKSLASH = "r_app_path_backslash";
        public const string R_APP_NAME = "r_app_name";
        public const string R_APP_SEQUENCE = "r_app_sequence";
        public const string R_APP_SEQUENCE_FOLDERS_COMBINED = "r_app_sequence_folders_combined";
        public const string R_APP_POOL_URL = "r_app_pool_url";
        public const string R_APP_POOL_PATH = "r_app_pool_path";
        public const string R_SEQUENCE_PATH = "r_sequence_path";
        public const string R_SEQUENCE_PATH_BACKSLASH = "r_sequence_path_backslash";
        /// <summary>
        /// R_SEQUENCE_PATH_ORIGINAL, R_APP_PATH_ORIGINAL and R_REPORT_PATH_ORG use different
        /// suffixes (_original and _org), so a search for one spelling misses the other.
        /// </summary>
        public const string R_SEQUENCE_PATH_ORIGINAL = "r_sequence_path_original";
        public const string R_APP_PATH_PARENT = "r_app_path_parent";
        public const string R_APP_SINGLE_FILE = "r_app_single_file";
        public const string R_APP_PATH_ORIGINAL = "r_app_path_original";
        public const string R_APP_FOLDER = "r_app_folder";
        public const string R_APP_SEQUENCE_INITIAL = "r_app_sequence_initial";
        public const string R_APP_FORMAT = "r_app_format";
        public const string R_ALTERNATIVE_ROOT_PATHS = "r_alternative_root_paths";
        public const string R_ENFORCE_ALTROOT = "r_enforce_altroot";
        public const string R_PREFLIGHT_VALIDATION = "r_preflight_validation";
        public const string R_ALLOW_CROSS_APP_REFERENCES_IN_STAGING_MODE = "r_allow_cross_app_references_in_staging_mode";
        public const string R_OPERATING_SYSTEM = "r_operating_system";

        public const string R_EXECUTION_MODE = "r_execution_mode";
        public const string R_STOP_PROGRESS_REPORTING = "r_stop_progress_reporting";
        public const string R_PROGRESS_INFO_STEP_TEXT = "r_progress_info_step_text";
        /// <summary>
        /// The runtime variables say percent while the matching p_ progress names say percentage,
        /// e.g. r_progress_info_step_percent against p_progress_step_percentage.
        /// </summary>
        public const string R_PROGRESS_INFO_STEP_PERCENT = "r_progress_info_step_percent";
        public const string R_PROGRESS_INFO_PERCENT = "r_progress_info_percent";
        public const string R_PROGRESS_INFO_TEXT = "r_progress_info_text";
        public const string R_PROGRESS_CURRENT_ACTIVITY_GUID = "r_progress_current_activity_guid";
        public const string R_PROGRESS_CURRENT_GROUP_GUID = "r_progress_current_group_guid";

        /// <summary>
        /// The P_PROFILE_PROGRESS_ identifiers map to values without profile_, such as
        /// p_progress_custom; the same holds for the anchor names further down.
        /// </summary>
        public const string P_PROFILE_PROGRESS_CUSTOM = "p_progress_custom";

        public const string P_PROFILE_PROGRESS_MAIN_PERCENTAGE = "p_progress_main_percentage";
        public const string P_PROFILE_PROGRESS_MAIN_TEXT = "p_progress_main_text";
        public const string P_PROFILE_PROGRESS_STEP_PERCENTAGE = "p_progress_step_percentage";
        public const string P_PROFILE_PROGRESS_STEP_TEXT = "p_progress_step_text";

        /// <summary>
        /// Several names in this group are prefixes of others, e.g. r_baseline_optimization_cache
        /// of r_baseline_optimization_cache_max_age_in_hours, so only exact comparison tells them
        /// apart.
        /// </summary>
        public const string R_BASELINE_OPTIMIZATION_ENABLED = "r_baseline_optimization_enabled";
        public const string R_BASELINE_OPTIMIZATION_DO_NOT_WRITE_CACHE = "r_baseline_optimization_do_not_write_cache";
        public const string R_BASELINE_OPTIMIZATION_CACHE = "r_baseline_optimization_cache";
        public const string R_BASELINE_OPTIMIZATION_PREVIOUS_CACHE_PATH = "r_baseline_optimization_previous_cache_path";
        public const string R_BASELINE_OPTIMIZATION_CACHE_MAX_AGE_IN_HOURS = "r_baseline_optimization_cache_max_age_in_hours";
        public const string R_BASELINE_OPTIMIZATION_PREVIOUS_CACHE = "r_baseline_optimization_previous_cache";
        public const string R_BASELINE_OPTIMIZATION_SKIP_PDF_WITH_FINDINGS_IF_UNCHANGED = "r_baseline_optimization_skip_pdf_with_findings_if_unchanged";
        public const string R_REPORT_PATH = "r_report_path";
        public const string R_REPORT_PATH_BACKSLASH = "r_report_path_backslash";
        public const string R_REPORT_PATH_ORG = "r_report_path_org";
        /// <summary>
        /// These report variables drop report_ from their values: r_keep_raw_xml_reports,
        /// r_compress_to_zip and r_create_datetime_folder.
        /// </summary>
        public const string R_REPORT_KEEP_RAW_XML_REPORTS = "r_keep_raw_xml_reports";
        public const string R_REPORT_COMPRESS_TO_ZIP = "r_compress_to_zip";
        public const string R_REPORT_COPY_TO_ZIP_APPLICATION = "r_report_copy_to_zip_application";
        public const string R_REPORT_ZIP_FILE = "r_report_zip_file";
        public const string R_REPORT_CREATE_DATETIME_FOLDER = "r_create_datetime_folder";
        public const string P_REPORT_SHOW_PDF_INFO = "p_report_show_pdf_info";
        public const string R_REPORT_POOL_URL = "r_report_pool_url";
        public const string R_REPORT_GENERATE_PDF = "r_report_generate_pdf";
        public const string R_REPORTING_DB_CONNECTION_STRING_SETTINGS = "r_reporting_db_connection_string_settings";
        public const string R_DELETE_XSLFO_TEMP_FILES = "r_delete_xslfo_temp_files";
        public const string R_CUT_OFF_TEXT_FROM_FINDINGS = "r_cut_off_text_from_findings";
        public const string R_CUT_OFF_POOL_URL_FROM_LINKS = "r_cut_off_pool_url_from_links";
        public const string R_CLIENTS_LICENSE_TEXT_FOR_REPORT = "r_clients_license_text_for_report";
        public const string R_EDITOR_DEBUG = "r_editor_debug";
        public const string R_CONFIG_PATH = "r_config_path";
        public const string R_CONFIG_PATH_BACKSLASH = "r_config_path_backslash";
        public const string R_SYSTEMVERSION = "r_systemversion";
        public const string R_MAX_THREADS = "r_max_threads";
        public const string R_SHOW_THREADS = "r_show_threads";
        /// <summary>
        /// The value carries the r_int_ prefix though the identifier does not say so. Since r_int_
        /// and r_bool_ both begin with r_, a name like this also matches PREFIX_RUNTIME_SETTING, so
        /// a test for the typed prefixes has to come before the plain one to tell them apart.
        /// </summary>
        public const string R_MAX_CACHED_PDF = "r_int_max_cached_pdf";
        /// <summary>
        /// This value is ConfigurationKeys.OfflineValidation with the r_ prefix added.
        /// </summary>
        public const string R_OFFLINE_VALIDATION = "r_offline_validation";
        public const string R_IS_CONFIGURED_RESUMEPOINT = "r_is_configured_resumepoint";
        /// <summary>
        /// r_backbones_found is a prefix of the _current_sequence, _previous_sequences and
        /// _next_sequences names further down.
        /// </summary>
        public const string R_BACKBONES_FOUND = "r_backbones_found";
        public const string R_STF_LEAF_IDS = "r_stf_leaf_ids";
        public const string R_WEBLINK_PATTERN = "r_weblink_pattern";


        /// <summary>
        /// R_LOG_FILE and R_LOG_FILE_ACTUAL are separate variables, and the first is also a prefix
        /// of the second.
        /// </summary>
        public const string R_LOG_FILE = "r_log_file";

        public const string R_LOG_FILE_ACTUAL = "r_log_file_actual";

        public const string R_LOG_ENABLED = "r_log_enabled";

        public const string R_LOG_DEBUG_WFE = "r_log_debug_wfe";

        /// <summary>
        /// The configuration key is log_separation, while this variable adds _enabled.
        /// </summary>
        public const string R_LOG_SEPARATION_ENABLED = "r_log_separation_enabled";

        public const string R_LOG_LEVEL = "r_log_level";

        public const string R_CURRENTVIEW_FILE = "r_currentview_file";
        public const string R_US_ECTD_ALLOW_CROSSREFS_FROM_UNCOVERED_SECTIONS = "r_us_ectd_allow_crossrefs_from_uncovered_sections";
        public const string R_US_ECTD_CURRENT_VIEW_MODE_STF_ONLY = "r_us_ectd_current_view_mode_stf_only";
        public const string R_READY_FOR_ADAM = "r_ready_for_adam";
        public const string R_ADAM_SYSTEMVERSION = "r_adam_systemversion";
        public const string R_ADAM_PROGRESS_TEXT = "r_adam_progress_text";
        public const string R_ADAM_PROGRESS_PERCENTAGE = "r_adam_progress_percentage";
        public const string R_ADAM_SNAPSHOT_PATH = "r_adam_snapshot_path";

        /// <summary>
        /// For activity type configuration: 'Activity', 'ActivityGroup'
        /// </summary>
        public const string R_MODULE_CONTEXT_ACTIVITY = "r_module_context_activity";

        /// <summary>
        /// Context gathering invokeitem activity
        /// </summary>
        public const string R_INVOKE_ITEM_CONTEXT_ACTIVITY = "r_invoke_item_context_activity";

        /// <summary>
        /// Carries the r_bool_ prefix, as does r_bool_keep_trigger_reports below although its
        /// identifier omits BOOL.
        /// </summary>
        public const string R_BOOL_SORT_LINKS_BEFORE_DESTINATION_CHECK = "r_bool_sort_links_before_destination_check";
        public const string R_PROFILE_BLACKLIST_PDF_RENDITION = "r_profile_blacklist_pdf_rendition";

        public const string R_PDF_TOTAL_PAGES = "r_pdf_total_pages";
        public const string R_CONTEXT_INFO_SEQUENCES = "r_context_info_sequences";
        public const string R_REFERENCED_SEQS = "r_referenced_seqs";
        public const string R_MISSING_SEQS = "r_missing_seqs";
        public const string R_PDF_INCLUDE_ENCRYPTED_COMPATIBLE = "r_pdf_include_encrypted_compatible";
        public const string R_PDF_CROSS_REF_TABLE_CHECK_WHITELIST = "r_pdf_cross_ref_table_check_whitelist";
        public const string R_PDF_XFA_ERROR_TAG = "r_pdf_xfa_error_tag";

        /// <summary>
        /// r_triggered_profile is a prefix of every other name in this group, including the _desc
        /// and _fallback forms.
        /// </summary>
        public const string R_TRIGGERED_PROFILE = "r_triggered_profile";
        public const string R_TRIGGERED_PROFILE_DESC = "r_triggered_profile_desc";
        public const string R_TRIGGERED_PROFILE_FALLBACK = "r_triggered_profile_fallback";
        public const string R_TRIGGERED_PROFILE_FALLBACK_DESC = "r_triggered_profile_fallback_desc";
        public const string R_TRIGGERED_PROFILE_WAIT_BEFORE_SWITCH = "r_triggered_profile_wait_before_switch";

        public const string R_KEEP_TRIGGER_REPORTS = "r_bool_keep_trigger_reports";

        public const string R_USE_NEW_REPORTING = "r_use_new_reporting";
        public const string R_TARGET_VERSION = "r_target_version";
        public const string R_ENFORCE_TARGET_VERSION = "r_enforce_target_version";

        public const string P_REPORT_STYLESHEET_MAIN = "p_report_stylesheet_main";
        public const string P_REPORT_STYLESHEET_SUMMARY = "p_report_stylesheet_summary";
        public const string P_REPORT_BRANDINGTEXT = "p_report_branding_text";
        public const string P_REPORT_NAME = "p_report_name";
        public const string P_REPORT_TITLE = "p_report_title";
        public const string P_REPORT_DESCRIPTION = "p_report_description";
        public const string P_REPORT_SHOW_USER = "p_report_show_user";
        public const string P_REPORT_FOLDER_MODE = "p_report_folder_mode";
        public const string P_REPORT_SPLIT_THRESHOLD = "p_report_split_threshold";
        public const string P_REPORT_MIN_SEVERITY = "p_report_min_severity";
        public const string P_REPORT_KEEP_INFO = "p_report_keep_info";
        /// <summary>
        /// ConfigurationKeys.SaveResultsInDatabase is the different string
        /// jobhandler_svc_save_results_in_database, and this profile name does not share it.
        /// </summary>
        public const string P_SAVE_RESULTS_IN_DATABASE = "p_save_results_in_database";
        public const string P_SAVE_FULL_REPORT_IN_DATABASE = "p_save_full_report_in_database";
        public const string P_PROFILE_RESUME_AT = "p_profile_resume_at";

        public const string P_PROFILE_PROGRESS_ANCHORS_COMPLETED = "p_progress_anchors_completed";
        public const string P_PROFILE_PROGRESS_ANCHOR_COUNT = "p_progress_anchor_count";
        public const string P_PROFILE_IS_TRIGGER = "p_profile_is_trigger";
        public const string P_PROFILE_DEFAULT_DATETIME_FORMAT = "p_profile_default_datetime_format";

        /// <summary>
        /// The identifier maps to the short value p_name.
        /// </summary>
        public const string P_PROFILE_LOCALIZEDNAME = "p_name";

        /// <summary>
        /// These are two distinct names, p_fullpathname and p_profile_fullpathname, so code reading
        /// one does not see the other.
        /// </summary>
        public const string P_PROFILE_FULLPATHNAME = "p_fullpathname";
        public const string P_PROFILE_FULLPATHNAME1 = "p_profile_fullpathname";
        public const string P_PROFILE_PATH = "p_profile_path";
        public const string P_PROFILE_PATH_BACKSLASH = "p_profile_path_backslash";

        /// <summary>
        /// A composite format string with {0} and {1}. Despite the P_ identifier, the result starts
        /// with [checksum], not p_, so PREFIX_PROFILE_SETTING does not match it.
        /// </summary>
        public const string P_BACKBONE_CHECKSUM = "[checksum][{0}]{1}";
        public const string P_CUSTOM_DATA_EMBEDDED = "p_custom_data_embedded";

        public const string P_PROFILE_RESTORE_REPORT_FROM = "p_profile_restore_report_from";
        public const string P_ECTD_TRACKING_MODE = "p_ectd_tracking_mode";
        public const string P_DISABLE_XML_CACHE = "p_disable_xml_cache";
        public const string P_DOCUBRIDGE_USER = "p_docubridge_user";
        public const string P_DOCUBRIDGE_PASSWORD = "p_docubridge_password";


        public const string R_BACKBONES_FOUND_CURRENT_SEQUENCE = "r_backbones_found_current_sequence";
        public const string R_BACKBONES_FOUND_PREVIOUS_SEQUENCES = "r_backbones_found_previous_sequences";
        public const string R_BACKBONES_FOUND_NEXT_SEQUENCES = "r_backbones_found_next_sequences";

        /// <summary>
        /// These format strings take a value for ParseDTD and a name, e.g.
        /// string.Format(R_XMLDOCUMENT, true, "a.xml") gives [xdoc][ParseDTD=True]a.xml, so one
        /// file yields a separate name for each ParseDTD value. None of them start with r_.
        /// </summary>
        public const string R_NAMESPACEMANAGER = "[nsmgr][ParseDTD={0}]{1}";
        public const string R_XMLDOCUMENT = "[xdoc][ParseDTD={0}]{1}";
        public const string R_XPATHNAVIGATOR = "[xpathnavigator][ParseDTD={0}]{1}";
        public const string R_BASELINE_OPTIMIZATION_SHOW_SKIPPED = "r_baseline_optimization_show_skipped";

        public const string P_CREATE_REPORT = "p_create_report";
        public const string P_COPY_PROFILE_TO_REPORT = "p_copy_profile_to_report";
        public const string P_SEQNUMBER_LENGTH = "p_seqnumber_length";
        public const string P_KEEP_SNAPSHOT_FILES_AFTER_COMPLETION = "p_keep_snapshot_files_after_completion";
        public const string P_USE_PROGRESS_VARIABLES = "p_use_progress_variables";
        public const string P_PASSWORD_CERTIFICATE_THUMB = "p_password_certificate_thumb";
    }
}
