/*
 * Holds resource keys as string constants so callers look up localized text by name instead of by
 * literal. Two key styles appear: lowercase values starting with i18n_ and uppercase values
 * starting with __I18N_. Because these are const, their values are copied into each referencing
 * assembly at compile time, so a changed value takes effect there only after those assemblies are
 * rebuilt.
 */
namespace Zalvavia.Workflow.Engine;

public static class LocalizationKeys
{
    public const string REPORT_FOLDER_CONFLICT = "i18n_report_folder_conflict";

    public const string REPORT_FOLDER_COLLISION = "i18n_report_folder_collision";

    public const string RESULTS_ARE_INCOMPLETE = "i18n_results_are_incomplete";

    public const string RESULTS_ARE_INCOMPLETE2 = "i18n_results_are_incomplete2";

    public const string INVALID_APPLICATION_PATH = "i18n_invalid_application_path";

    public const string LICENSE_NOT_LOADED = "i18n_license_not_loaded";

    public const string PROGRESS_COMPILING_REPORT_FILES = "i18n_progress_compiling_report_files";

    /// <summary>
    /// RPT_NOTE through RPT_HEADER_DESCRIPTION all use the __I18N_RPT_ prefix.
    /// </summary>
    public const string RPT_NOTE = "__I18N_RPT_NOTE";

    public const string RPT_BRANDINGTEXT = "__I18N_RPT_BRANDINGTEXT";

    public const string RPT_LINK_URL_CUT_OFF = "__I18N_RPT_LINK_URL_CUT_OFF";

    public const string RPT_PROFILE_PATH = "__I18N_RPT_PROFILE_PATH";

    public const string RPT_LICENSETEXT = "__I18N_RPT_LICENSETEXT";

    public const string RPT_RESULTS = "__I18N_RPT_RESULTS";

    public const string RPT_TOTAL_FILES = "__I18N_RPT_TOTAL_FILES";

    public const string RPT_TOTAL_FOLDERS = "__I18N_RPT_TOTAL_FOLDERS";

    public const string RPT_TOTAL_PDF_FILES = "__I18N_RPT_TOTAL_PDF_FILES";

    public const string RPT_TOTAL_PDF_PAGES = "__I18N_RPT_TOTAL_PDF_PAGES";

    public const string RPT_TOTAL_SIZE = "__I18N_RPT_TOTAL_SIZE";

    public const string RPT_HEADER_TITLE = "__I18N_RPT_HEADER_TITLE";

    public const string RPT_HEADER_DESCRIPTION = "__I18N_RPT_HEADER_DESCRIPTION";

    /// <summary>
    /// Despite its RPT_ name, this value uses the lowercase i18n_rpt_ form, so a constant's name
    /// does not tell which style its value has.
    /// </summary>
    public const string RPT_BASELINE_IMPACT = "i18n_rpt_baseline_impact";

    public const string GENERATING_PDF_REPORT = "i18n_generating_pdf_report";

    public const string EXECUTION_SUSPENDED = "i18n_execution_suspended";

    public const string APPLICATION_FILE_DOES_NOT_EXIST = "i18n_application_file_does_not_exist";

    public const string APPLICATION_DOES_NOT_EXIST = "i18n_application_does_not_exist";

    /// <summary>
    /// The constant name and value differ: TXT_VALIDATOR_EXCEPTION holds __I18N_REPORT_EXCEPTION,
    /// so search resource files by value, not by name.
    /// </summary>
    public const string TXT_VALIDATOR_EXCEPTION = "__I18N_REPORT_EXCEPTION";

    /// <summary>
    /// The three protection keys cover protection by Zalvavia, by a customer, and no protection.
    /// </summary>
    public const string TXT_RPT_PROFILE_IS_PROTECTED_ZALVAVIA = "__I18N_PROFILE_PROTECTED";

    public const string TXT_RPT_PROFILE_IS_PROTECTED_CUSTOMER = "__I18N_PROFILE_PROTECTED_CUSTOMER";

    public const string TXT_RPT_PROFILE_IS_NOT_PROTECTED = "__I18N_PROFILE_NOT_PROTECTED";

    /// <summary>
    /// These three TXT_RPT_ keys use the __I18N_REPORT_ prefix rather than __I18N_RPT_.
    /// </summary>
    public const string TXT_RPT_PRECEDINGSEQS = "__I18N_REPORT_PRECEDINGSEQS";

    public const string TXT_RPT_REFERENCEDSEQS = "__I18N_REPORT_REFERENCEDSEQS";

    public const string TXT_RPT_MISSINGSEQS = "__I18N_REPORT_MISSINGSEQS";

    /// <summary>
    /// Unlike the TXT_RPT_ keys above, this one uses the lowercase i18n_ style.
    /// </summary>
    public const string TXT_RPT_INTERNAL_ITEM_NOT_FOUND = "i18n_txt_rpt_internal_item_not_found";

    public const string RULE_ERROR_PROCESSING = "i18n_rule_error_processing";

    public const string RULE_TRIGGERED_AFFECTED_RULES = "i18n_rule_triggered_affected_rules";

    /// <summary>
    /// The RULE_NOT_LICENSED keys form a pair whose values differ only in the _subject and _text
    /// suffix.
    /// </summary>
    public const string RULE_NOT_LICENSED_SUBJECT = "i18n_rule_not_licensed_subject";

    public const string RULE_NOT_LICENSED_TEXT = "i18n_rule_not_licensed_text";

    /// <summary>
    /// The four USAGE_NOT_LICENSED keys share the prefix i18n_usage_not_licensed_ and differ only
    /// in their suffix.
    /// </summary>
    public const string USAGE_NOT_LICENSED_VERSION_FILE_INVALID = "i18n_usage_not_licensed_version_file_invalid";

    public const string USAGE_NOT_LICENSED_VERSION_NOT_AVAILABLE = "i18n_usage_not_licensed_version_not_available";

    public const string USAGE_NOT_LICENSED_CALLER_NOT_REGISTERED = "i18n_usage_not_licensed_caller_not_registered";

    public const string USAGE_NOT_LICENSED_CALLER_REQUIRES_OTHER_LICENSE = "i18n_usage_not_licensed_caller_requires_other_license";

    /// <summary>
    /// The remaining keys cover profile licensing and validity; three
    /// ENCRYPTED_PROFILE_NOT_LICENSED variants end in _no_key, _wrong_key and _wrong_sn.
    /// </summary>
    public const string UNPROTECTED_PROFILE_NOT_ALLOWED = "i18n_unprotected_profile_not_allowed";

    public const string CUSTOMER_PROTECTED_PROFILE_NOT_ALLOWED = "i18n_customer_protected_profile_not_allowed";

    public const string PROFILE_NOT_LICENSED = "i18n_profile_not_licensed";

    public const string PROFILE_ID_NOT_LICENSED = "i18n_profile_id_not_licensed";

    public const string ENCRYPTED_PROFILE_NOT_LICENSED_NO_KEY = "i18n_encrypted_profile_not_licensed_no_key";

    public const string ENCRYPTED_PROFILE_NOT_LICENSED_WRONG_KEY = "i18n_encrypted_profile_not_licensed_wrong_key";

    public const string ENCRYPTED_PROFILE_NOT_LICENSED_WRONG_SN = "i18n_encrypted_profile_not_licensed_wrong_sn";

    public const string PROFILE_NOT_VALID = "i18n_profile_not_valid";
}
