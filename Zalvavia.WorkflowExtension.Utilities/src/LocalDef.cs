/*
 * Holds keys for localized report error texts as compile-time constants. Each value is the
 * constant's own name in lower case, so every key matches its identifier one to one.
 */
namespace Zalvavia.Workflow.Extension.Utilities;

/// <summary>
/// Local definitions for this extension.
/// </summary>
public static class LocalDef
{
    public const string I18N_TXT_RPT_ERROR_FOLDER_NOT_EMPTY_AND_COULD_NOT_BE_DELETED = "i18n_txt_rpt_error_folder_not_empty_and_could_not_be_deleted";

    public const string I18N_TXT_RPT_ERROR_UNSUPPORTED_COMPRESSION_FORMAT = "i18n_txt_rpt_error_unsupported_compression_format";

    public const string I18N_TXT_RPT_ERROR_ACCESSING_FILE = "i18n_txt_rpt_error_accessing_file";

    public const string I18N_TXT_RPT_ERROR_DECRYPTING_PASSWORD = "i18n_txt_rpt_error_decrypting_password";

    /// <summary>
    /// Missing variables and empty variables have separate keys, so the two failures can be
    /// reported with different texts.
    /// </summary>
    public const string I18N_TXT_RPT_ERROR_MISSING_VARIABLES = "i18n_txt_rpt_error_missing_variables";

    public const string I18N_TXT_RPT_ERROR_EMPTY_VARIABLES = "i18n_txt_rpt_error_empty_variables";

    public const string I18N_TXT_RPT_ERROR_LOADING_CONFIG_FILE = "i18n_txt_rpt_error_loading_config_file";
}
