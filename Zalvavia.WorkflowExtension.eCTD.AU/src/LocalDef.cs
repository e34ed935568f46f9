/*
 * Localization keys that CheckEnvelopeCodesAction wraps with the engine's Localization.AddWrapper
 * for report findings; the two error keys take the element's local name, the other two the
 * offending item and value.
 */
namespace Zalvavia.Workflow.Extension.eCTD.AU;

public static class LocalDef
{
    public const string I18N_TXT_RPT_ERROR_IN_ENVELOPE_ELEMENT = "i18n_txt_rpt_error_in_envelope_element";
    public const string I18N_TXT_RPT_ERROR_CHECKING_ENVELOPE_ELEMENT = "i18n_txt_rpt_error_checking_envelope_element";
    public const string I18N_TXT_RPT_MISSING_VALUE_FOR_ENVELOPE_ELEMENT = "i18n_txt_rpt_missing_value_for_envelope_element";
    public const string I18N_TXT_RPT_INVALID_VALUE_FORMAT_FOR_ENVELOPE_ELEMENT = "i18n_txt_rpt_invalid_value_format_for_envelope_element";
}
