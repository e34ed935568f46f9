/*
 * Collects string constants shared by the extension: localization keys for error messages, and the
 * two values of the standard XML xml:space attribute. Because they are const, each value is copied
 * into the compiled code that uses it, so changing one means rebuilding that code.
 */
namespace Zalvavia.Workflow.Extension.OfficeDocuments
{
    public static class LocalDef
    {
        /// <summary>
        /// Each key's value is the constant's name in lower case, for example
        /// I18N_OFFICE_ERROR_MISSING_FILE_PATH becomes i18n_office_error_missing_file_path; a new
        /// key written the same way stays aligned with the existing ones.
        /// </summary>
        public const string I18N_OFFICE_ERROR_MISSING_FILE_PATH = "i18n_office_error_missing_file_path";
        public const string I18N_OFFICE_ERROR_UNABLE_TO_LOAD_DOCUMENT = "i18n_office_error_unable_to_load_document";
        public const string I18N_OFFICE_ERROR_UNABLE_TO_CLOSE_DOCUMENT = "i18n_office_error_unable_to_close_document";
        public const string I18N_OFFICE_ERROR_UNABLE_TO_SAVE_DOCUMENT = "i18n_office_error_unable_to_save_document";
        public const string I18N_OFFICE_ERROR_WORKSHEET_NOT_FOUND = "i18n_office_error_worksheet_not_found";
        public const string I18N_OFFICE_ERROR_WORKSHEET_NOT_SPECIFIED = "i18n_office_error_worksheet_not_specified";
        public const string I18N_OFFICE_ERROR_WORKSHEET_DUPLICATE = "i18n_office_error_worksheet_duplicate";
        public const string I18N_OFFICE_ERROR_UNKNOWN_COLOR_NAME = "i18n_office_error_unknown_color_name";
        public const string I18N_OFFICE_ERROR_UNKNOWN_BORDER_STYLE = "i18n_office_error_unknown_border_style";
        public const string I18N_OFFICE_ERROR_UNKNOWN_VERTICAL_ALIGNMENT = "i18n_office_error_unknown_vertical_alignment";
        public const string I18N_OFFICE_ERROR_UNKNOWN_HORIZONTAL_ALIGNMENT = "i18n_office_error_unknown_horizontal_alignment";
        public const string I18N_OFFICE_ERROR_UNKNOWN_MODE = "i18n_office_error_unknown_mode";
        public const string I18N_OFFICE_ERROR_UNKNONW_BORDER = "i18n_office_error_unknonw_border";
        public const string I18N_OFFICE_ERROR_NO_MORE_PARAGRAPHS = "i18n_office_error_no_more_paragraphs";
        public const string I18N_OFFICE_ERROR_XML_COULD_NOT_BE_CONSTRUCTED = "i18n_office_error_xml_could_not_be_constructed";
        public const string I18N_OFFICE_ERROR_EXTRACTING_DATA = "i18n_office_error_extracting_data";
        public const string I18N_OFFICE_ERROR_DOCUMENT_NOT_LOADED = "i18n_office_error_document_not_loaded";
        public const string I18N_OFFICE_ERROR_CANNOT_EXTRACT_TEXT = "i18n_office_error_cannot_extract_text";

        /// <summary>
        /// In XML, xml:space="preserve" keeps leading, trailing and repeated whitespace in text
        /// content, while "default" leaves whitespace handling to the consuming application.
        /// </summary>
        public const string XML_ATTRIBUTE_SPACES_PRESERVE = "preserve";
        public const string XML_ATTRIBUTE_SPACES_DEFAULT = "default";
    }
}
