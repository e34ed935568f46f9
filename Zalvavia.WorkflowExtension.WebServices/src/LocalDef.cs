/*
 * Holds the pattern for form-data part names and the localization keys used in error texts.
 */
using System.Text.RegularExpressions;

namespace Zalvavia.Workflow.Extension.WebServices;

public static class LocalDef
{
    /// <summary>
    /// Matches whole names only, such as form_data_3 or form_data_12.
    /// </summary>
    public static readonly Regex FormDataRootRegex = new("^form_data_[0-9]+$");

    public const string I18N_TXT_RPT_ERROR_INVALID_AUTHENTICATIONLEVEL = "i18n_txt_rpt_error_invalid_authenticationlevel";
    public const string I18N_TXT_RPT_ERROR_INVALID_AUTOMATICDECOMPRESSION = "i18n_txt_rpt_error_invalid_automaticdecompression";
    public const string I18N_TXT_RPT_ERROR_INVALID_FORM_DATA = "i18n_txt_rpt_error_invalid_form_data";
}
