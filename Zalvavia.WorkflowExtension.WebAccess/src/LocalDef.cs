/*
 * Collects localization keys, parameter names and the session variable name as string constants.
 */
namespace Zalvavia.Workflow.Extension.WebAccess;

public static class LocalDef
{
    public const string I18N_TXT_RPT_WEB_ACCESS_ERROR_GETTING_CUSTOM_FORM_VALUES = "i18n_txt_rpt_web_access_error_getting_custom_form_value";
    public const string I18N_TXT_RPT_WEB_ACCESS_ERROR_MISSING_CUSTOM_FORM_VALUES = "i18n_txt_rpt_web_access_error_missing_custom_form_value";
    public const string PARAM_SAVE_ERROR_TO = "save_error_to";
    public const string PARAM_SAVE_SUCCESS_TO = "save_success_to";
    public const string PARAM_REPORT_ERROR = "report_error";
    /// <summary>
    /// The three error-handling parameter names above, joined with commas.
    /// </summary>
    public const string DEFAULT_PARAMS = "save_error_to,save_success_to,report_error";
    public const string PARAM_FORM_JSON = "form_json";
    public const string PARAM_SEPARATOR = "separator";
    public const string PARAM_SESSION_ID = "session_id";
    /// <summary>
    /// Engine variable that CustomFormAction reads when no session_id parameter is supplied.
    /// </summary>
    public const string R_SESSION_ID = "r_session_id";
}
