/*
 * Constant string keys; the value of each constant repeats its own name in lower case.
 */
namespace Zalvavia.Workflow.Connector;

public static class LocalDef
{
    public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_CONNECTION_CREDENTIALS = "i18n_txt_rpt_docubridge_error_connection_credentials";
	public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_IN_ASSISTEDCOMP_NO_CMSPARAMS = "i18n_txt_rpt_docubridge_error_in_assistedcomp_no_cmsparams";
	public const string I18N_TXT_RPT_DOCUBRIDGE_ERROR_IN_ASSISTEDCOMP_UNKNOWN_FOLDER = "i18n_txt_rpt_docubridge_error_in_assistedcomp_unknown_folder";
}
