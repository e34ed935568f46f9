/*
 * Holds the keys under which localized message texts are looked up, and each value is its
 * constant's name in lower case. XptXmlReader passes the XmlReader group to the engine's
 * Localization.Get. For the namestr type and justification keys, it also feeds the returned text
 * to string.Format with the rejected value as the only argument.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.eCTD.StudyData;

public static class LocalDef
{
    /// <summary>
    /// Keep the lower-case-name pattern when adding a key. The lookup receives the value, so a
    /// constant renamed without its value still finds the old text.
    /// </summary>
    public const string I18N_TXT_RPT_ECTD_XPT_FILE_NOT_READABLE = "i18n_txt_rpt_ectd_xpt_file_not_readable";
    public const string I18N_TXT_RPT_ECTD_XPT_UNKNOWN_COLUMN_NAME = "i18n_txt_rpt_ectd_xpt_unknown_column_name";
    public const string I18N_TXT_RPT_ECTD_XPT_SEARCH_COLUMN_VALUE_NO_DOUBLE = "i18n_txt_rpt_ectd_xpt_search_column_value_no_double";
    public const string I18N_TXT_RPT_ECTD_XPT_SEARCH_COLUMN_VALUE_NOT_FOUND = "i18n_txt_rpt_ectd_xpt_search_column_value_not_found";
    public const string I18N_TXT_RPT_ECTD_XPT_CAN_NOT_CONVERT = "i18n_txt_rpt_ectd_xpt_can_not_convert";
    public const string I18N_TXT_RPT_ECTD_XPT_CONVERT_INVALID_OUTPUT_FORMAT = "i18n_txt_rpt_ectd_xpt_convert_invalid_output_format";
    public const string I18N_TXT_RPT_ECTD_XPT_CREATE_ERROR = "i18n_txt_rpt_ectd_xpt_create_error";
    public const string I18N_TXT_RPT_ECTD_XPT_STRING_TO_LONG = "i18n_txt_rpt_ectd_xpt_string_to_long";
    public const string I18N_TXT_RPT_ECTD_XPT_STRING_TO_LONG_FOR_FIELD = "i18n_txt_rpt_ectd_xpt_string_to_long_for_field";

    // Reader
    public const string I18N_TXT_RPT_ECTD_XPT_READER_READ_LIBRARY_HEADER_ERROR = "i18n_txt_rpt_ectd_xpt_reader_read_library_header_error";
    public const string I18N_TXT_RPT_ECTD_XPT_READER_READ_MEMBER_HEADER_ERROR = "i18n_txt_rpt_ectd_xpt_reader_read_member_header_error";
    public const string I18N_TXT_RPT_ECTD_XPT_READER_READ_DESCRIPTOR_HEADER_ERROR = "i18n_txt_rpt_ectd_xpt_reader_read_descriptor_header_error";
    public const string I18N_TXT_RPT_ECTD_XPT_READER_READ_NAMESTR_HEADER_ERROR = "i18n_txt_rpt_ectd_xpt_reader_read_namestr_header_error";
    public const string I18N_TXT_RPT_ECTD_XPT_READER_READ_NAMESTR_HEADER_INCOMPLETE_ERROR = "i18n_txt_rpt_ectd_xpt_reader_read_namestr_header_incomplete_error";
    public const string I18N_TXT_RPT_ECTD_XPT_READER_READ_OBSERVATION_HEADER_ERROR = "i18n_txt_rpt_ectd_xpt_reader_read_observation_header_error";
    public const string I18N_TXT_RPT_ECTD_XPT_READER_BYTE_OFFSET_ERROR = "i18n_txt_rpt_ectd_xpt_reader_byte_offset_error";

    // XmlReader
    public const string I18N_TXT_RPT_ECTD_XML_READER_MEMBER_WITHOUT_NAME_ERROR = "i18n_txt_rpt_ectd_xml_reader_member_without_name_error";
    /// <summary>
    /// Formatted with the Type element's text as {0}, so the localized text should contain that
    /// placeholder.
    /// </summary>
    public const string I18N_TXT_RPT_ECTD_XML_READER_INVALID_NAMESTR_TYPE_ERROR        = "i18n_txt_rpt_ectd_xml_reader_invalid_namestr_type_error";
    /// <summary>
    /// Formatted the same way, with the rejected FormatJustification text as {0}.
    /// </summary>
    public const string I18N_TXT_RPT_ECTD_XML_READER_INVALID_FORMAT_JUSTIFICATION_ERROR = "i18n_txt_rpt_ectd_xml_reader_invalid_format_justification_error";
}
