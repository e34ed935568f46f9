/*
 * Gathers the program's shared string constants in one static class: localization keys whose
 * values start with i18n_, plus names of app settings, stored settings and configuration keys,
 * package file names, variant names and the application title. No code runs here. Every member is
 * a public const string, so C# copies each value into every assembly that uses it when that
 * assembly is compiled, and a changed value only reaches dependents once they are rebuilt. All
 * i18n entries except the license-type prefix carry an @RES trailing comment, and no other
 * constant does. Because the keys are plain literals, the compiler cannot check that a value
 * matches any resource entry.
 */
namespace Zalvavia.eValidator.SharedLib;

// ReSharper disable once InconsistentNaming
public static class LocalDef
{
    // Info

    public const string I18N_CONFIGURATION_UPDATES_COMPATIBLE_VERSIONS_UNKNOWN = "i18n_configuration_updates_compatible_versions_unknown"; // @RES
    /// <summary>
    /// These keys share the i18n_configuration_updates_ prefix in both constant name and value. So
    /// do the ones in the later block that starts at I18N_CONFIGURATION_UPDATES_AVAILABLE, so a
    /// search on that prefix finds both sets.
    /// </summary>
    public const string I18N_CONFIGURATION_UPDATES_TARGET_VERSION_LOWER = "i18n_configuration_updates_target_version_lower"; // @RES
    /// <summary>
    /// Directory-not-found and file-not-found are separate keys with distinct values, so each
    /// missing-source case has its own text.
    /// </summary>
    public const string I18N_CONFIGURATION_UPDATES_SOURCE_DIRECTORY_NOT_FOUND = "i18n_configuration_updates_source_directory_not_found"; // @RES
    public const string I18N_CONFIGURATION_UPDATES_SOURCE_FILE_NOT_FOUND = "i18n_configuration_updates_source_file_not_found"; // @RES
    /// <summary>
    /// In this block every value equals the lowercased constant name; the package-info,
    /// package-version and packages-XML keys differ only in their suffixes.
    /// </summary>
    public const string I18N_CONFIGURATION_UPDATES_NO_PACKAGE_INFO = "i18n_configuration_updates_no_package_info"; // @RES
    public const string I18N_CONFIGURATION_UPDATES_PACKAGE_NO_VERSION = "i18n_configuration_updates_package_no_version"; // @RES
    public const string I18N_CONFIGURATION_UPDATES_PACKAGES_XML_NOT_FOUND = "i18n_configuration_updates_packages_xml_not_found"; // @RES
    public const string I18N_CONFIGURATION_UPDATES_APPLICATION_PATH = "i18n_configuration_updates_application_path"; // @RES
    public const string I18N_CONFIGURATION_UPDATES_RECOMMENDED = "i18n_configuration_updates_recommended"; // @RES
    public const string I18N_CONFIGURATION_UPDATES_AVAILABLE_PACKAGES = "i18n_configuration_updates_available_packages"; // @RES
    public const string I18N_CONFIGURATION_UPDATES_CURRENTLY_INSTALLED = "i18n_configuration_updates_currently_installed"; // @RES
    public const string I18N_CONFIGURATION_UPDATES_CONFIRM_DLG_CAPTION = "i18n_configuration_updates_confirm_dlg_caption"; // @RES
    public const string I18N_CONFIGURATION_UPDATES_CONFIRM_DLG_TEXT = "i18n_configuration_updates_confirm_dlg_text"; // @RES
    /// <summary>
    /// Its wording matches the allowed_application_paths setting name below, but the two are
    /// distinct: this one is a message key and that one names a setting.
    /// </summary>
    public const string I18N_APPLICATION_PATH_NOT_ALLOWED = "i18n_application_path_not_allowed"; // @RES
    /// <summary>
    /// This is not the same key as I18N_UPDATES_ERROR further down. The values differ
    /// (i18n_updates_server_error versus i18n_updates_error), so using one in place of the other
    /// selects different text.
    /// </summary>
    public const string I18N_UPDATES_SERVER_ERROR = "i18n_updates_server_error"; // @RES

    public const string APP_SETTING_UPDATE_SERVER_URL = "update_server_url";
    /// <summary>
    /// The value does not echo the constant name: it reads profile_package_update_location. A
    /// search of settings for configuration_update_package_location therefore finds nothing.
    /// </summary>
    public const string APP_SETTING_CONFIGURATION_UPDATE_PACKAGE_LOCATION = "profile_package_update_location";
    public const string APP_SETTING_ALLOWED_APPLICATION_PATHS = "allowed_application_paths";
    /// <summary>
    /// A bare file name with extension and no folder part, so it only names a file once it is
    /// joined with a directory path.
    /// </summary>
    public const string CONFIGURATION_PACKAGE_FILE_NAME = "ConfigurationPackage.xml";
    /// <summary>
    /// Also a bare name, here of a .zip archive; like the XML name above, it contains no path
    /// separators.
    /// </summary>
    public const string RUNNER_PACKAGE_NAME = "RunnerPackage.zip";
    /// <summary>
    /// Server and Client are capitalised, unlike the lowercase keys around them, so an ordinal
    /// comparison with "server" or "client" would not match.
    /// </summary>
    public const string SERVER_VARIANT = "Server";
    public const string CLIENT_VARIANT = "Client";
    /// <summary>
    /// Its wording overlaps the profile_package_update_location setting name, but it is a separate
    /// key with its own value, and the two cannot stand in for each other.
    /// </summary>
    public const string R_PROFILE_UPDATE_LOCATION_OVERWRITE = "r_profile_update_location_overwrite";

    /// <summary>
    /// Button caption keys follow the i18n_button_ pattern; the proxy block's Test and Proxy
    /// buttons at the end of the class use it too.
    /// </summary>
    public const string I18N_BUTTON_OK = "i18n_button_ok"; // @RES
    public const string I18N_BUTTON_CANCEL = "i18n_button_cancel"; // @RES
    /// <summary>
    /// The selection titles here all begin with i18n_title_please_select_ and end in one item kind
    /// each: profile, application folder, application file, report folder and altseq folder.
    /// </summary>
    public const string I18N_TITLE_PLEASE_SELECT_PROFILE = "i18n_title_please_select_profile"; // @RES
    public const string I18N_LBL_CUSTOM_PROFILE = "i18n_lbl_custom_profile"; // @RES
    public const string I18N_FILE_FILTER_XML_OR_ALL = "i18n_file_filter_xml_or_all"; // @RES
    public const string I18N_TITLE_PLEASE_SELECT_APPLICATION_FOLDER = "i18n_title_please_select_application_folder"; // @RES
    public const string I18N_TITLE_PLEASE_SELECT_APPLICATION_FILE = "i18n_title_please_select_application_file"; // @RES
    public const string I18N_TITLE_PLEASE_SELECT_REPORT_FOLDER = "i18n_title_please_select_report_folder"; // @RES
    public const string I18N_TITLE_PLEASE_SELECT_ALTSEQ_FOLDER = "i18n_title_please_select_altseq_folder"; // @RES

    public const string I18N_LBL_RULES_DISABLED = "i18n_lbl_rules_disabled"; // @RES
    public const string I18N_LBL_RULES_PASSED_OK = "i18n_lbl_rules_passed_ok"; // @RES

    /// <summary>
    /// Prompt keys use the i18n_prompt_ prefix, while the application-check messages among them use
    /// i18n_application_, so the two kinds can be told apart by value.
    /// </summary>
    public const string I18N_PROMPT_PROCEED_ZIP = "i18n_prompt_proceed_zip"; // @RES
    public const string I18N_PROMPT_ABORT_VALIDATION = "i18n_prompt_abort_validation"; // @RES
    public const string I18N_PROMPT_KEEP_REPORT_FILES = "i18n_prompt_keep_report_files"; // @RES
    /// <summary>
    /// Each application-check key (not matching the profile, lacking M1, non-numeric sequence, root
    /// drive) names a distinct condition and has a distinct value.
    /// </summary>
    public const string I18N_APPLICATION_DOES_NOT_MATCH_PROFILE = "i18n_application_does_not_match_profile"; // @RES
    public const string I18N_APPLICATION_DOES_NOT_HAVE_M1 = "i18n_application_does_not_have_m1"; // @RES
    public const string I18N_APPLICATION_SEQUENCE_NOT_NUMERIC = "i18n_application_sequence_not_numeric"; // @RES
    public const string I18N_APPLICATION_IS_ROOT_DRIVE = "i18n_application_is_root_drive"; // @RES
    public const string I18N_PROMPT_FOLDER_DELETE = "i18n_prompt_folder_delete"; // @RES

    public const string I18N_MSG_SUPPORT_CONTACT = "i18n_msg_support_contact"; // @RES



    /// <summary>
    /// Holds the four-letter word empty, not an empty string, so a test against string.Empty or ""
    /// does not match it.
    /// </summary>
    public const string EMPTY = "empty";




    /// <summary>
    /// This is not an i18n key, and its value is not the same as I18N_CUSTOMIZE_PROFILE_SETTINGS,
    /// which reads i18n_customize_profile_settings.
    /// </summary>
    public const string CUSTOMIZE_PROFILE = "customize_profile";

    /// <summary>
    /// Holds literal display text rather than a key to look up.
    /// </summary>
    public const string APPLICATION_TITLE = "ZALVAVIA eValidator";

    // App settings
    public const string APP_SETTING_CONFIGURATION_UPDATE_MODE = "configuration_update_mode";
    /// <summary>
    /// A settings name worded like the ActivateLicenseUrl property of IUtility; the constant holds
    /// only the key name, not a URL.
    /// </summary>
    public const string APP_SETTING_ACTIVATE_LICENSE_URL = "activate_license_url";

    // Settings
    public const string SETTING_QUICK_BAR = "workS_quickBarSettings";
    /// <summary>
    /// Unlike the quick-bar setting name above, whose value mixes case as workS_quickBarSettings,
    /// this value is all lowercase, and each must be spelled exactly as written here.
    /// </summary>
    public const string SETTING_LOCK_ALL_PROFILES = "lock_all_profiles";

    // Keys
    public const string CONFIG_KEY_CLIENT_MAX_PARALLEL = "max_parallel_validations_in_batch_processing";

    // Localization keys
    public const string I18N_UPDATES_NOTHING = "i18n_updates_nothing"; // @RES
    /// <summary>
    /// I18N_UPDATES_AVAILABLE and its _LINK variant are two keys with different values; the base
    /// key does not cover the link text.
    /// </summary>
    public const string I18N_UPDATES_AVAILABLE = "i18n_updates_available"; // @RES
    public const string I18N_UPDATES_AVAILABLE_LINK = "i18n_updates_available_link"; // @RES
    public const string I18N_UPDATES_ERROR = "i18n_updates_error"; // @RES
    public const string I18N_UPDATES_SAME_CONTENT = "i18n_updates_same_content"; // @RES
    /// <summary>
    /// This release-notes value is also the start of the four important-sections values below, so a
    /// prefix search on i18n_updates_release_notes returns five entries.
    /// </summary>
    public const string I18N_UPDATES_RELEASE_NOTES = "i18n_updates_release_notes"; // @RES
    public const string I18N_UPDATES_RELEASE_NOTES_IMPORTANT_SECTIONS = "i18n_updates_release_notes_important_sections"; // @RES
    /// <summary>
    /// The three section keys match by name the General, AgencyCompatibility and SystemRequirements
    /// members of AvailableUpdateImportantSectionType. Nothing here maps one to the other, so a new
    /// member there has no key here until one is added.
    /// </summary>
    public const string I18N_UPDATES_RELEASE_NOTES_IMPORTANT_SECTIONS_GENERAL = "i18n_updates_release_notes_important_sections_general"; // @RES
    public const string I18N_UPDATES_RELEASE_NOTES_IMPORTANT_SECTIONS_AGENCY_COMPATIBILITY = "i18n_updates_release_notes_important_sections_agency_compatibility"; // @RES
    public const string I18N_UPDATES_RELEASE_NOTES_IMPORTANT_SECTIONS_SYSTEM_REQUIREMENTS = "i18n_updates_release_notes_important_sections_system_requirements"; // @RES
    public const string I18N_UPDATES_INSTALL = "i18n_updates_install"; // @RES
    public const string I18N_SOFTWARE_UPDATE_NOT_SIGNED = "i18n_software_update_not_signed"; // @RES
    public const string I18N_SOFTWARE_UPDATE_DOWNLOAD = "i18n_software_update_download"; // @RES

    public const string I18N_CONFIGURATION_UPDATES_AVAILABLE = "i18n_configuration_updates_available"; // @RES
    public const string I18N_CONFIGURATION_UPDATES_WAIT_MESSAGE = "i18n_configuration_updates_wait_message"; // @RES
    public const string I18N_CONFIGURATION_UPDATES_SUCCESS = "i18n_configuration_updates_success"; // @RES
    public const string I18N_CONFIGURATION_UPDATES_ERROR_UNKNOWN = "i18n_configuration_updates_error_unknown"; // @RES
    /// <summary>
    /// The unknown-error and error-in-report keys are distinct values for two error cases; neither
    /// falls back to the other here.
    /// </summary>
    public const string I18N_CONFIGURATION_UPDATES_ERROR_IN_REPORT = "i18n_configuration_updates_error_in_report"; // @RES
    public const string I18N_CONFIGURATION_UPDATES_RESTART = "i18n_configuration_updates_restart"; // @RES


    /// <summary>
    /// The three cannot-load keys cover a plain profile, a removed profile and an update profile,
    /// each with its own value.
    /// </summary>
    public const string I18N_CANNOT_LOAD_PROFILE = "i18n_cannot_load_profile"; // @RES
    public const string I18N_CANNOT_LOAD_REMOVED_PROFILE = "i18n_cannot_load_removed_profile"; // @RES
    public const string I18N_CANNOT_LOAD_UPDATE_PROFILE = "i18n_cannot_load_update_profile"; // @RES

    public const string I18N_CUSTOMIZE_PROFILE_SETTINGS = "i18n_customize_profile_settings"; // @RES
    /// <summary>
    /// These log status keys are separate from the turn-on and turn-off logging keys further down
    /// (i18n_turn_on_logging, i18n_turn_off_logging).
    /// </summary>
    public const string I18N_LOG_ENABLED = "i18n_log_enabled"; // @RES
    public const string I18N_LOG_DISABLED = "i18n_log_disabled"; // @RES
    public const string I18N_LOG_SELECT = "i18n_log_select"; // @RES

    /// <summary>
    /// The rib keys keep mixed case in their values, such as i18n_ribLanguage, while most other
    /// keys are all lowercase; a lowercased copy like i18n_riblanguage is a different string.
    /// </summary>
    public const string I18N_RIBLANGUAGE = "i18n_ribLanguage"; // @RES
    public const string I18N_RIBSTARTVALIDATION = "i18n_ribStartValidation"; // @RES
    public const string I18N_RIBABORTVALIDATION = "i18n_ribAbortValidation"; // @RES
    public const string I18N_RESTART_TO_APPLY_LANGUAGE_CHANGE = "i18n_restart_to_apply_language_change"; // @RES
    public const string I18N_CHECKING_ZALVAVIA_WEBSITE = "i18n_checking_zalvavia_website"; // @RES

    /// <summary>
    /// The second rib group continues the same mixed-case pattern, for example i18n_ribShowReport.
    /// </summary>
    public const string I18N_RIBSHOWREPORT = "i18n_ribShowReport"; // @RES
    public const string I18N_RIBSAVEPROFILE = "i18n_ribSaveProfile"; // @RES
    public const string I18N_RIBSELECTAPPLICATION = "i18n_ribSelectApplication"; // @RES
    public const string I18N_RIBUSERGUIDE = "i18n_ribUserGuide"; // @RES
    public const string I18N_RIBCHANGELICENSE = "i18n_ribChangeLicense"; // @RES
    public const string I18N_RIBABOUT = "i18n_ribAbout"; // @RES
    /// <summary>
    /// I18N_LBL_SYSTEM_VERSION (i18n_lbl_system_version) and I18N_SYSTEM_VERSION further down
    /// (i18n_system_version) are different keys despite their similar names.
    /// </summary>
    public const string I18N_LBL_SYSTEM_VERSION = "i18n_lbl_system_version"; // @RES
    public const string I18N_LBL_UI_VERSION = "i18n_lbl_ui_version"; // @RES
    public const string I18N_LBL_ENGINE_VERSION = "i18n_lbl_engine_version"; // @RES
    public const string I18N_LBL_PRODUCT = "i18n_lbl_product"; // @RES
    public const string I18N_LBL_DESIGNED_BY = "i18n_lbl_designed_by"; // @RES
    public const string I18N_LBL_COPYRIGHT = "i18n_lbl_copyright"; // @RES
    public const string I18N_LBL_LICENSES = "i18n_lbl_licenses"; // @RES
    /// <summary>
    /// License-dialog keys share the i18n_licdlg_ prefix, and the four button entries add btn_
    /// after it.
    /// </summary>
    public const string I18N_LICDLG_HARDWAREKEY = "i18n_licdlg_hardwarekey"; // @RES
    public const string I18N_LICDLG_LICENSETYPE = "i18n_licdlg_licensetype"; // @RES
    public const string I18N_LICDLG_LICENSEDTO = "i18n_licdlg_licensedto"; // @RES
    public const string I18N_LICDLG_LICENSEDEXTENSIONS = "i18n_licdlg_licensedextensions"; // @RES
    public const string I18N_LICDLG_SERIALNO = "i18n_licdlg_serialno"; // @RES
    public const string I18N_LICDLG_EXPIRATION = "i18n_licdlg_expiration"; // @RES
    public const string I18N_LICDLG_NO_EXPIRATION = "i18n_licdlg_no_expiration"; // @RES
    public const string I18N_LICDLG_BTN_ACTIVATE_LICENSE = "i18n_licdlg_btn_activate_license"; // @RES
    public const string I18N_LICDLG_BTN_APPLY = "i18n_licdlg_btn_apply"; // @RES
    public const string I18N_LICDLG_BTN_SELECT = "i18n_licdlg_btn_select"; // @RES
    public const string I18N_LICDLG_BTN_CLOSE = "i18n_licdlg_btn_close"; // @RES

    /// <summary>
    /// This pair is inconsistent in casing: the description value is all lowercase, while the
    /// settings value is i18n_lblRuleSettings. Each must be used exactly as written.
    /// </summary>
    public const string I18N_LBLRULEDESCRIPTION = "i18n_lblruledescription"; // @RES
    public const string I18N_LBLRULESETTINGS = "i18n_lblRuleSettings"; // @RES

    public const string I18N_PREFIX_LICTYPE = "i18n_lictype_";

    public const string I18N_LIC_CHANGED_SUCCESSFULLY = "i18n_lic_changed_successfully"; // @RES
    public const string I18N_LIC_NOT_ACTIVATED = "i18n_lic_not_activated"; // @RES
    public const string I18N_CANNOT_OVERWRITE_PROTECTED_PROFILE = "i18n_cannot_overwrite_protected_profile"; // @RES

    public const string I18N_ACCESSING_REG_SERVER = "i18n_accessing_reg_server"; // @RES

    /// <summary>
    /// The first command-line key is general. The three after it name enable, disable and severity
    /// separately for the protected-profile case, each with its own value, mirroring the names of
    /// IUtility's CustomEnable, CustomDisable and CustomSeverity.
    /// </summary>
    public const string I18N_COMMAND_LINE_PARAM_NOT_ALLOWED = "i18n_command_line_param_not_allowed"; // @RES
    public const string I18N_COMMAND_LINE_PARAM_ENABLE_NOT_ALLOWED_PROFILE_IS_PROTECTED = "i18n_command_line_param_enable_not_allowed_profile_is_protected"; // @RES
    public const string I18N_COMMAND_LINE_PARAM_DISABLE_NOT_ALLOWED_PROFILE_IS_PROTECTED = "i18n_command_line_param_disable_not_allowed_profile_is_protected"; // @RES
    public const string I18N_COMMAND_LINE_PARAM_SEVERITY_NOT_ALLOWED_PROFILE_IS_PROTECTED = "i18n_command_line_param_severity_not_allowed_profile_is_protected"; // @RES

    public const string I18N_CHANGING_PROFILE_NOT_ALLOWED_WHILE_VALIDATING = "i18n_changing_profile_not_allowed_while_validating"; // @RES

    public const string I18N_PROMPT_RESET_PROFILE = "i18n_prompt_reset_profile"; // @RES
    public const string I18N_TXT_LICENSE_NOT_FOR_SERVER = "i18n_txt_license_not_for_server"; // @RES

    public const string I18N_MSG_PROFILE_CHANGED_BASIC = "i18n_msg_profile_changed_basic"; // @RES
    public const string I18N_MSG_CHOOSE_PROFILE_BASIC = "i18n_msg_choose_profile_basic"; // @RES

    public const string I18N_MSG_XSLT_SIGNATURE_INVALID = "i18n_msg_xslt_signature_invalid"; // @RES
    public const string I18N_MSG_RESX_SIGNATURE_INVALID = "i18n_msg_resx_signature_invalid"; // @RES

    public const string I18N_MSG_ERROR_INITIALIZING_ENGINE = "i18n_msg_error_initializing_engine"; // @RES

    public const string I18N_MSG_SEARCH_NOTHING_FOUND = "i18n_msg_search_nothing_found"; // @RES
    public const string I18N_MSG_SEARCH_NO_OTHER_MATCHES = "i18n_msg_search_no_other_matches"; // @RES

    public const string I18N_PROMPT_SAVE_PROFILE = "i18n_prompt_save_profile"; // @RES
    public const string I18N_PROMPT_SAVE_PROFILE_CUSTOM_SETTINGS = "i18n_prompt_save_profile_custom_settings"; // @RES

    public const string I18N_MSG_LOADING_LICENSE = "i18n_msg_loading_license"; // @RES

    public const string I18N_MSG_PROFILE_REQUIRES_LICENSE = "i18n_msg_profile_requires_license"; // @RES

    public const string I18N_MSG_SERIAL_NUMBER_INVALID = "i18n_msg_serial_number_invalid"; // @RES
    public const string I18N_MSG_HARDWARECODE_INVALID = "i18n_msg_hardwarecode_invalid"; // @RES

    public const string I18N_MSG_PROFILE_SAVED = "i18n_msg_profile_saved"; // @RES
    public const string I18N_MSG_PROFILE_PARAMETERS_SAVED = "i18n_msg_profile_parameters_saved"; // @RES

    public const string I18N_MSG_SWITCH_TO_NEW_PROFILE = "i18n_msg_switch_to_new_profile"; // @RES
    public const string I18N_MSG_NO_CONFIGURED_TRIGGERING_PROFILE = "i18n_msg_no_configured_triggering_profile"; // @RES
    public const string I18N_MSG_AUTO_DETECT_IN_PROGRESS = "i18n_msg_auto_detect_in_progress"; // @RES
    public const string I18N_MSG_AUTO_DETECT_NOT_SUCCESSFUL = "i18n_msg_auto_detect_not_successful"; // @RES
    public const string I18N_MSG_AUTO_DETECT_CONFIRM_SWITCH = "i18n_msg_auto_detect_confirm_switch"; // @RES

    /// <summary>
    /// The setting and parameter invalid-value messages are separate keys whose values differ only
    /// in that one word.
    /// </summary>
    public const string I18N_MSG_INVALID_SETTING_VALUE = "i18n_msg_invalid_setting_value"; // @RES
    public const string I18N_MSG_INVALID_PARAMETER_VALUE = "i18n_msg_invalid_parameter_value"; // @RES

    public const string I18N_MSG_PROFILE_EXPIRED = "i18n_msg_profile_expired"; // @RES
    public const string I18N_MSG_SELECT_CERTIFICATE = "i18n_msg_select_certificate"; // @RES

    // Dialog Profile Search
    public const string I18N_KEY_F1 = "i18n_key_f1"; // @RES
    /// <summary>
    /// F1 sits just above. The keys F1 to F12 plus Ctrl and Enter each end in the key's lowercase
    /// label; for example, I18N_KEY_F10 holds i18n_key_f10.
    /// </summary>
    public const string I18N_KEY_F2 = "i18n_key_f2"; // @RES
    public const string I18N_KEY_F3 = "i18n_key_f3"; // @RES
    public const string I18N_KEY_F4 = "i18n_key_f4"; // @RES
    public const string I18N_KEY_F5 = "i18n_key_f5"; // @RES
    public const string I18N_KEY_F6 = "i18n_key_f6"; // @RES
    public const string I18N_KEY_F7 = "i18n_key_f7"; // @RES
    public const string I18N_KEY_F8 = "i18n_key_f8"; // @RES
    public const string I18N_KEY_F9 = "i18n_key_f9"; // @RES
    public const string I18N_KEY_F10 = "i18n_key_f10"; // @RES
    public const string I18N_KEY_F11 = "i18n_key_f11"; // @RES
    public const string I18N_KEY_F12 = "i18n_key_f12"; // @RES
    public const string I18N_KEY_CTRL = "i18n_key_ctrl"; // @RES
    public const string I18N_KEY_ENTER = "i18n_key_enter"; // @RES

    /// <summary>
    /// The base and _2 forms, and the same pair again with _EXT, give four separate keys; none of
    /// the _2 or _EXT values is derived from another here.
    /// </summary>
    public const string I18N_SHOW_PROFILE_CONTENT_REPORT = "i18n_show_profile_content_report"; // @RES
    public const string I18N_SHOW_PROFILE_CONTENT_REPORT_2 = "i18n_show_profile_content_report_2"; // @RES
    public const string I18N_SHOW_PROFILE_CONTENT_REPORT_EXT = "i18n_show_profile_content_report_ext"; // @RES
    public const string I18N_SHOW_PROFILE_CONTENT_REPORT_EXT_2 = "i18n_show_profile_content_report_ext_2"; // @RES
    public const string I18N_SHOW_CONFIG_FOLDER = "i18n_show_config_folder"; // @RES
    public const string I18N_SHOW_USER_CONFIG_FILE = "i18n_show_user_config_file"; // @RES
    public const string I18N_SHOW_LOG_FOLDER = "i18n_show_log_folder"; // @RES
    public const string I18N_SHOW_LOG_FILE = "i18n_show_log_file"; // @RES
    public const string I18N_TURN_ON_LOGGING = "i18n_turn_on_logging"; // @RES
    public const string I18N_TURN_OFF_LOGGING = "i18n_turn_off_logging"; // @RES
    public const string I18N_INCREASE_FONT_SIZE = "i18n_increase_font_size"; // @RES
    public const string I18N_DECREASE_FONT_SIZE = "i18n_decrease_font_size"; // @RES

    public const string I18N_SYSTEM_VERSION = "i18n_system_version"; // @RES
    public const string I18N_CONFIGURATION_PACKAGE_VERSION = "i18n_configuration_package_version"; // @RES
    /// <summary>
    /// I18N_KEY holds i18n_key, which is also the start of all fourteen I18N_KEY_ values above, so
    /// a prefix search on i18n_key returns those entries as well.
    /// </summary>
    public const string I18N_KEY = "i18n_key"; // @RES
    public const string I18N_FUNCTION = "i18n_function"; // @RES
    /// <summary>
    /// I18N_DLG_OPTIONS is the shortest of the options-dialog values, and each of the seven after
    /// it appends one option suffix to it.
    /// </summary>
    public const string I18N_DLG_OPTIONS = "i18n_dlg_options"; // @RES
    public const string I18N_DLG_OPTIONS_INITIAL_SEQ = "i18n_dlg_options_initial_seq"; // @RES
    public const string I18N_DLG_OPTIONS_ALT_ROOT = "i18n_dlg_options_alt_root"; // @RES
    public const string I18N_DLG_OPTIONS_APPLY_BASELINE = "i18n_dlg_options_apply_baseline"; // @RES
    public const string I18N_DLG_OPTIONS_REPORT_TIMESTAMP = "i18n_dlg_options_report_timestamp"; // @RES
    public const string I18N_DLG_OPTIONS_OFFLINE_VALIDATION = "i18n_dlg_options_offline_validation"; // @RES
    public const string I18N_DLG_OPTIONS_ADD_XML_REPORTS = "i18n_dlg_options_add_xml_reports"; // @RES
    public const string I18N_DLG_OPTIONS_ADD_PDF_REPORT = "i18n_dlg_options_add_pdf_report"; // @RES
    /// <summary>
    /// I18N_CHANGE_LICENSE (i18n_change_license) differs from I18N_RIBCHANGELICENSE
    /// (i18n_ribChangeLicense) above.
    /// </summary>
    public const string I18N_CHANGE_LICENSE = "i18n_change_license"; // @RES

    /// <summary>
    /// The value i18n_lblprofilesettings has no separators inside the label name, unlike the
    /// i18n_dlg_profile_settings_ keys that follow it.
    /// </summary>
    public const string I18N_LBLPROFILESETTINGS = "i18n_lblprofilesettings"; // @RES
    public const string I18N_DLG_PROFILE_SETTINGS_PROFILE_PATH = "i18n_dlg_profile_settings_profile_path"; // @RES
    public const string I18N_DLG_PROFILE_SETTINGS_PROFILE_TITLE = "i18n_dlg_profile_settings_profile_title"; // @RES
    public const string I18N_DLG_PROFILE_SETTINGS_REPORT_LOGO = "i18n_dlg_profile_settings_report_logo"; // @RES
    public const string I18N_DLG_PROFILE_SETTINGS_REPORT_BRANDING = "i18n_dlg_profile_settings_report_branding"; // @RES
    public const string I18N_DLG_PROFILE_SETTINGS_REPORT_DESCRIPTION = "i18n_dlg_profile_settings_report_description"; // @RES
    public const string I18N_DLG_PROFILE_SETTINGS_REPORT_TITLE = "i18n_dlg_profile_settings_report_title"; // @RES
    public const string I18N_DLG_PROFILE_SETTINGS_REPORT_SPLIT = "i18n_dlg_profile_settings_report_split"; // @RES
    public const string I18N_DLG_PROFILE_SETTINGS_REPORT_SHOW_USER = "i18n_dlg_profile_settings_report_show_user"; // @RES

    /// <summary>
    /// Profile-search keys share i18n_dlg_profile_search_, and the three rule-specific ones add
    /// rule_ after it.
    /// </summary>
    public const string I18N_DLG_PROFILE_SEARCH_TITLE = "i18n_dlg_profile_search_title"; // @RES
    public const string I18N_DLG_PROFILE_SEARCH_RESET = "i18n_dlg_profile_search_reset"; // @RES
    public const string I18N_DLG_PROFILE_SEARCH_RULE_TITLE = "i18n_dlg_profile_search_rule_title"; // @RES
    public const string I18N_DLG_PROFILE_SEARCH_RULE_COMMENT = "i18n_dlg_profile_search_rule_comment"; // @RES
    public const string I18N_DLG_PROFILE_SEARCH_SECTION = "i18n_dlg_profile_search_section"; // @RES
    public const string I18N_DLG_PROFILE_SEARCH_ACTION = "i18n_dlg_profile_search_action"; // @RES
    public const string I18N_DLG_PROFILE_SEARCH_RULE_CHECK = "i18n_dlg_profile_search_rule_check"; // @RES

    public const string I18N_PLEASE_WAIT = "i18n_please_wait"; // @RES
    public const string I18N_MSG_LOADING = "i18n_msg_loading"; // @RES

    public const string I18N_PROFILE_ID_NOT_LICENSED = "i18n_profile_id_not_licensed"; // @RES

    /// <summary>
    /// The cat_severity and severity keys are different entries, despite the overlap in their
    /// values.
    /// </summary>
    public const string I18N_DLG_RULE_SETTINGS_CAT_SEVERITY = "i18n_dlg_rule_settings_cat_severity"; // @RES
    public const string I18N_DLG_RULE_SETTINGS_SEVERITY = "i18n_dlg_rule_settings_severity"; // @RES
    public const string I18N_DLG_RULE_SETTINGS_PARAMETERS = "i18n_dlg_rule_settings_parameters"; // @RES

    /// <summary>
    /// The proxy block combines a dialog title, labels and two button keys. Its labels use
    /// i18n_label_, a prefix found nowhere else in this class, whose other labels use i18n_lbl_.
    /// </summary>
    public const string I18N_DLG_PROXY_SETTINGS = "i18n_dlg_proxy_settings"; // @RES
    public const string I18N_LABEL_BYPASS_PROXY = "i18n_label_bypass_proxy"; // @RES
    public const string I18N_LABEL_PROXY_URL = "i18n_label_proxy_url"; // @RES
    public const string I18N_LABEL_PROXY_DOMAIN = "i18n_label_proxy_domain"; // @RES
    public const string I18N_LABEL_PROXY_USER = "i18n_label_proxy_user"; // @RES
    public const string I18N_LABEL_PROXY_PASSWORD = "i18n_label_proxy_password"; // @RES
    /// <summary>
    /// This is separate from the password label above; the two values differ only by the encrypt_
    /// part.
    /// </summary>
    public const string I18N_LABEL_PROXY_ENCRYPT_PASSWORD = "i18n_label_proxy_encrypt_password"; // @RES
    public const string I18N_BUTTON_TEST = "i18n_button_test"; // @RES
    public const string I18N_BUTTON_PROXY = "i18n_button_proxy"; // @RES
    public const string I18N_LABEL_PROXY_SHOW_DIALOG_ON_START = "i18n_label_proxy_show_dialog_on_start"; // @RES
    public const string I18N_LABEL_PROXY_USE_DEFAULT_CREDENTIALS = "i18n_label_proxy_use_default_credentials"; // @RES
}
