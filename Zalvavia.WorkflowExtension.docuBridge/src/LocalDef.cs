/*
 * Holds a fixed set of string keys as public constants of one static class, so other code can
 * refer to each key by a compile-time name instead of repeating the literal. Every value but one
 * is its constant name in lower case, and all of them start with i18n_txt_rpt_. The keys are plain
 * data with no lookup, grouping or validation here, so any text resource must match the exact
 * value strings.
 */
namespace Zalvavia.Workflow.Extension.docuBridge;

/// <summary>
/// With only const members, the class holds no state and needs no instance. Because the members are
/// const, C# copies each value into every compiled caller, so a changed value takes effect only in
/// assemblies rebuilt against this one.
/// </summary>
public static class LocalDef
{
    /// <summary>
    /// The first three keys have no error segment, unlike the later docuBridge keys, so matching on
    /// i18n_txt_rpt_docubridge_error alone does not select them.
    /// </summary>
    public const string I18N_TXT_RPT_DOCUBRIDGE_NO_APPLICATION_MATCH               = "i18n_txt_rpt_docubridge_no_application_match";
    public const string I18N_TXT_RPT_DOCUBRIDGE_NO_SUBMISSION_MATCH                = "i18n_txt_rpt_docubridge_no_submission_match";
    public const string I18N_TXT_RPT_DOCUBRIDGE_CANNOT_START_EXCHANGE_JOB          = "i18n_txt_rpt_docubridge_cannot_start_exchange_job";
    public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_VERIFYING_ATTRIBUTE_VALUE    = "i18n_txt_rpt_docubridge_error_verifying_attribute_value";
    public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_STARTING_PUBLISHING_JOB      = "i18n_txt_rpt_docubridge_error_starting_publishing_job";
    public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_MISSING_SEARCH_CRITERIA      = "i18n_txt_rpt_docubridge_error_missing_search_criteria";
    public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_GETTING_VERSION              = "i18n_txt_rpt_docubridge_error_getting_version";
    public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_GETTING_POOLS                = "i18n_txt_rpt_docubridge_error_getting_pools";
    public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_GETTING_EMAIL_ADDRESS        = "i18n_txt_rpt_docubridge_error_getting_email_address";
    public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_GETTING_USER_DESC            = "i18n_txt_rpt_docubridge_error_getting_user_desc";
    public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_EXECUTING_CUSTOM_PROC        = "i18n_txt_rpt_docubridge_error_executing_custom_proc";
    /// <summary>
    /// This value is not the lowercased name because it drops the word getting. Any text resource
    /// or string comparison must use i18n_txt_rpt_docubridge_error_job_info as written, not a key
    /// rebuilt from the constant name.
    /// </summary>
    public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_GETTING_JOB_INFO             = "i18n_txt_rpt_docubridge_error_job_info";
    public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_MORE_THAN_ONE_APP_MATCH      = "i18n_txt_rpt_docubridge_error_more_than_one_app_match";
    public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_SEQS_ALREADY_EXIST           = "i18n_txt_rpt_docubridge_error_seqs_already_exist";
    public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_NO_MATCHING_IMPORT_FORMAT    = "i18n_txt_rpt_docubridge_error_no_matching_import_format";
    public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_POOL_PATH_INVALID            = "i18n_txt_rpt_docubridge_error_pool_path_invalid";
    public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_NO_INDEX_FILES               = "i18n_txt_rpt_docubridge_error_no_index_files";
    public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_NO_INDEX_FILES_FOR_SEQS      = "i18n_txt_rpt_docubridge_error_no_index_files_for_seqs";
    public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_STARTING_IMPORT_JOB          = "i18n_txt_rpt_docubridge_error_starting_import_job";
    public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_IMPORT_NO_JOBID              = "i18n_txt_rpt_docubridge_error_import_no_jobid";
    public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_SETTING_ATTRIBUTE            = "i18n_txt_rpt_docubridge_error_setting_attribute";
    public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_GETTING_ATTRIBUTE            = "i18n_txt_rpt_docubridge_error_getting_attribute";
    public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_IN_EXCHANGE                  = "i18n_txt_rpt_docubridge_error_in_exchange";
    public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_IN_DVO                       = "i18n_txt_rpt_docubridge_error_in_dvo";
    public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_IN_SEARCH                    = "i18n_txt_rpt_docubridge_error_in_search";
    public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_IN_IMPORT                    = "i18n_txt_rpt_docubridge_error_in_import";
    /// <summary>
    /// This key is the import key above plus a suffix, so a prefix match on
    /// i18n_txt_rpt_docubridge_error_in_import also matches it. The same holds for the publish key
    /// and its pooltype variant two lines down.
    /// </summary>
    public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_IN_IMPORT_APP_PATH_MISSING   = "i18n_txt_rpt_docubridge_error_in_import_app_path_missing";
    public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_IN_PUBLISH                   = "i18n_txt_rpt_docubridge_error_in_publish";
    public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_IN_PUBLISH_POOLTYPE_PARAM    = "i18n_txt_rpt_docubridge_error_in_publish_pooltype_param";
    public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_GETTING_DICTIONARY           = "i18n_txt_rpt_docubridge_error_getting_dictionary";
    /// <summary>
    /// The assistedcomp key here and the next two share one prefix, with the no_cmstype and
    /// no_cmsparams variants adding a suffix. A prefix match on the base key therefore catches all
    /// three.
    /// </summary>
    public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_IN_ASSISTEDCOMP              = "i18n_txt_rpt_docubridge_error_in_assistedcomp";
    public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_IN_ASSISTEDCOMP_NO_CMSTYPE   = "i18n_txt_rpt_docubridge_error_in_assistedcomp_no_cmstype";
    public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_IN_ASSISTEDCOMP_NO_CMSPARAMS = "i18n_txt_rpt_docubridge_error_in_assistedcomp_no_cmsparams";
    public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_MISSING_EMAIL                = "i18n_txt_rpt_docubridge_error_missing_email";
    public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_MISSING_USERNAME             = "i18n_txt_rpt_docubridge_error_missing_username";
    public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_MISSING_OR_INVALID_USERID    = "i18n_txt_rpt_docubridge_error_missing_or_invalid_userid";
    public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_NOT_FOUND                    = "i18n_txt_rpt_docubridge_error_not_found";
    public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_GETTING_USER_NAME            = "i18n_txt_rpt_docubridge_error_getting_user_name";
    public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_MISSING_ATTRIBUTE_KEY        = "i18n_txt_rpt_docubridge_error_missing_attribute_key";
    public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_MISSING_DVOID                = "i18n_txt_rpt_docubridge_error_missing_dvoid";
    public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_MISSING_USERID               = "i18n_txt_rpt_docubridge_error_missing_userid";
    public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_PERMISSION_NOT_NUMERIC       = "i18n_txt_rpt_docubridge_error_permission_not_numeric";
    public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_USERID_NOT_NUMERIC           = "i18n_txt_rpt_docubridge_error_userid_not_numeric";
    public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_GETTING_USER_INFO            = "i18n_txt_rpt_docubridge_error_getting_user_info";
    /// <summary>
    /// These three keys use a foundation segment instead of docubridge while sitting in the same
    /// class. Code that filters keys by the docubridge segment leaves them out.
    /// </summary>
    public const string I18N_TXT_RPT_FOUNDATION_ERROR_GETTING_WEB_BASE_URL         = "i18n_txt_rpt_foundation_error_getting_web_base_url";
    public const string I18N_TXT_RPT_FOUNDATION_ERROR_GETTING_AUTH_HEADER          = "i18n_txt_rpt_foundation_error_getting_auth_header";
    public const string I18N_TXT_RPT_FOUNDATION_ERROR_GETTING_USER_UI_SETTINGS     = "i18n_txt_rpt_foundation_error_getting_user_ui_settings";
    /// <summary>
    /// This last key carries neither the docubridge nor the foundation segment, only the shared
    /// i18n_txt_rpt prefix followed directly by error.
    /// </summary>
    public const string I18N_TXT_RPT_ERROR_LOADING_XML_FILE                        = "i18n_txt_rpt_error_loading_xml_file";
}
