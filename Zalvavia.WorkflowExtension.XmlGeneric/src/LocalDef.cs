/*
 * Holds string constants in one static class. Most are localization keys that are handed to
 * engine.Localization to produce report and error texts. Lookups use the constant's value, not its
 * name, so changing a value changes which localized text is found. Every key value is lowercase
 * except I18N_TXT_RPT_XMLANALYSIS_INVALID_VALUE, whose value repeats its name in capitals.
 */
namespace Zalvavia.Workflow.Extension.XmlGeneric
{
    public static class LocalDef
    {
        public const string I18N_TXT_RPT_XMLANALYSIS_INVALID_VALUE = "I18N_TXT_RPT_XMLANALYSIS_INVALID_VALUE";
        /// <summary>
        /// WorkflowExtensionXmlGeneric also writes several of these keys as string literals:
        /// found_matches, see_files, the xmlanalysis duplicates key and the error duplicates key.
        /// Editing a value here does not reach those calls.
        /// </summary>
        public const string I18N_TXT_RPT_XMLANALYSIS_FOUND_MATCHES = "i18n_txt_rpt_xmlanalysis_found_matches";
        public const string I18N_TXT_RPT_XMLANALYSIS_SEE_FILES = "i18n_txt_rpt_xmlanalysis_see_files";
        public const string I18N_TXT_RPT_XMLANALYSIS_DUPLICATES_FOUND = "i18n_txt_rpt_xmlanalysis_duplicates_found";
        public const string I18N_TXT_RPT_XMLANALYSIS_VALIDATION_ERROR = "i18n_txt_rpt_xmlanalysis_validation_error";
        public const string I18N_TXT_RPT_XMLANALYSIS_FRAGMENT_VALIDATION_ERROR = "i18n_txt_rpt_xmlanalysis_fragment_validation_error";
        public const string I18N_TXT_RPT_ERROR_MISSING_JSONPATH = "i18n_txt_rpt_error_missing_jsonpath";
        public const string I18N_TXT_RPT_ERROR_MISSING_JSON_FILE = "i18n_txt_rpt_error_missing_json_file";
        public const string I18N_TXT_RPT_ERROR_LOADING_XML_FILE = "i18n_txt_rpt_error_loading_xml_file";
        public const string I18N_TXT_RPT_ERROR_MISSING_XML_FILE = "i18n_txt_rpt_error_missing_xml_file";
        public const string I18N_TXT_RPT_ERROR_DUPLICATES_FOUND = "i18n_txt_rpt_error_duplicates_found";
        public const string I18N_TXT_RPT_ERROR_JSON_TYPE_UNKNOWN = "i18n_txt_rpt_error_json_type_unknown";
        public const string I18N_TXT_RPT_ERROR_JSON_TYPE_INVALID = "i18n_txt_rpt_error_json_type_invalid";
        public const string I18N_TXT_RPT_ERROR_JSON_CONVERSION_ERROR = "i18n_txt_rpt_error_json_conversion_error";
        public const string I18N_TXT_RPT_ERROR_XML_TO_JSON = "i18n_txt_rpt_error_xml_to_json";
        public const string I18N_TXT_RPT_ERROR_MISSING_VARIABLE_TO_SAVE_RESULT = "i18n_txt_rpt_error_missing_variable_to_save_result";
        public const string I18N_TXT_RPT_ERROR_MISSING_VARIABLE_OR_FILE = "i18n_txt_rpt_error_missing_variable_or_file";
        public const string I18N_TXT_RPT_ERROR_MISSING_XSLT = "i18n_txt_rpt_error_missing_xslt";
        public const string I18N_TXT_RPT_ERROR_RSA_KEY = "i18n_txt_rpt_error_rsa_key";
        public const string I18N_TXT_RPT_ERROR_VERIFYING_SIG = "i18n_txt_rpt_error_verifying_sig";
        public const string I18N_TXT_RPT_ERROR_SIGNING = "i18n_txt_rpt_error_signing";
        /// <summary>
        /// These last two are not localization keys. They are literal name strings, "array" and
        /// "arrayItem".
        /// </summary>
        public const string JSON_ARRAY_DEFAULT_ROOT = "array";
        public const string JSON_ARRAY_DEFAULT_ITEM = "arrayItem";
    }
}
