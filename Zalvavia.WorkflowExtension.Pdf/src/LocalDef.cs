// ReSharper disable BuiltInTypeReferenceStyle

namespace Zalvavia.Workflow.Extension.Pdf;

/// <summary>
/// Every member is a public const String, so its value is copied into calling code at compile time;
/// after changing one, rebuild any other assembly that uses it, or that assembly keeps the old
/// text. Values are grouped by kind in regions: marker texts, message keys, one literal message and
/// resource keys.
/// </summary>
public static class LocalDef
{
    #region error type "broken (internal)" hyperlink messages

    /// <summary>
    /// Holds the same text as TXT_BROKEN_BOOKMARK_INTERNAL_ERROR, so comparing a string against the
    /// two cannot tell hyperlink from bookmark. The two also cannot both serve as case labels in
    /// one switch, because equal constants make duplicate labels.
    /// </summary>
    public const String TXT_BROKEN_HYPERLINK_INTERNAL_ERROR = "(broken)";
    /// <summary>
    /// Equal to TXT_INTERNAL_BOOKMARK, so the same limits on telling the two apart by value apply.
    /// </summary>
    public const String TXT_INTERNAL_HYPERLINK = "(internal)";

    public const String TXT_BROKEN_BOOKMARK_INTERNAL_ERROR = "(broken)";
    public const String TXT_INTERNAL_BOOKMARK = "(internal)";

    #endregion

    #region I18N keys

    /// <summary>
    /// In this region each value is the constant's name in lower case; for example,
    /// I18N_TXT_RPT_PDF_TOTAL gives "i18n_txt_rpt_pdf_total". The values are key strings rather
    /// than readable prose.
    /// </summary>
    public const String I18N_TXT_RPT_PDF_TOTAL = "i18n_txt_rpt_pdf_total";

    /// <summary>
    /// Hyperlink and bookmark versions of a message are separate keys, here and further down (not
    /// working, format problem), so each can be reported on its own.
    /// </summary>
    public const String I18N_TXT_RPT_PDF_COULD_NOT_GET_HYPERLINKS = "i18n_txt_rpt_pdf_could_not_get_hyperlinks";
    public const String I18N_TXT_RPT_PDF_COULD_NOT_GET_BOOKMARKS = "i18n_txt_rpt_pdf_could_not_get_bookmarks";

    /// <summary>
    /// The NEES and VNEES variants are separate keys whose values keep the name's letters exactly,
    /// so a single leading "v" is the only thing separating them.
    /// </summary>
    public const String I18N_TXT_RPT_PDF_UNEXPECTED_LINK_IN_NEES_MAIN_TOC = "i18n_txt_rpt_pdf_unexpected_link_in_nees_main_toc";
    public const String I18N_TXT_RPT_PDF_IGNORE_LIST_APPLIES_TO_ALL = "i18n_txt_rpt_pdf_ignore_list_applies_to_all";
    public const String I18N_TXT_RPT_PDF_IGNORED_FILES = "i18n_txt_rpt_pdf_ignored_files";
    public const String I18N_TXT_RPT_PDF_IGNORED_FILES_FILTER = "i18n_txt_rpt_pdf_ignored_files_filter";
    public const String I18N_TXT_RPT_PDF_IGNORED_FILES_CORRUPTED = "i18n_txt_rpt_pdf_ignored_files_corrupted";
    public const String I18N_TXT_RPT_PDF_IGNORE_LIST = "i18n_txt_rpt_pdf_ignore_list";
    public const String I18N_TXT_RPT_PDF_IGNORE_CORRUPTED_LIST = "i18n_txt_rpt_pdf_ignore_corrupted_list";

    public const String I18N_TXT_RPT_PDF_UNEXPECTED_LINK_IN_VNEES_MAIN_TOC = "i18n_txt_rpt_pdf_unexpected_link_in_vnees_main_toc";
    public const String I18N_TXT_RPT_PDF_UNEXPECTED_BOOKMARK_IN_VNEES_MAIN_TOC = "i18n_txt_rpt_pdf_unexpected_bookmark_in_vnees_main_toc";
    public const String I18N_TXT_RPT_PDF_MISSING_LINK_IN_NEES_MAIN_TOC = "i18n_txt_rpt_pdf_missing_link_in_nees_main_toc";
    public const String I18N_TXT_RPT_PDF_MISSING_LINK_IN_VNEES_MAIN_TOC = "i18n_txt_rpt_pdf_missing_link_in_vnees_main_toc";
    public const String I18N_TXT_RPT_PDF_MISSING_LINK_TO = "i18n_txt_rpt_pdf_missing_link_to";
    public const String I18N_TXT_RPT_PDF_INCORRECT_LINK_TO = "i18n_txt_rpt_pdf_incorrect_link_to";
    public const String I18N_TXT_RPT_PDF_HYPERLINK_IS_NOT_WORKING = "i18n_txt_rpt_pdf_hyperlink_is_not_working";
    public const String I18N_TXT_RPT_PDF_BOOKMARK_IS_NOT_WORKING = "i18n_txt_rpt_pdf_bookmark_is_not_working";

    public const String I18N_TXT_RPT_PDF_INVALID_LAYOUT_OR_MAGNIFICATION = "i18n_txt_rpt_pdf_invalid_layout_or_magnification";

    public const String I18N_TXT_RPT_PDF_BOOKMARKS_PANEL_NOT_VISIBLE = "i18n_txt_rpt_pdf_bookmarks_panel_not_visible";
    public const String I18N_TXT_RPT_PDF_BOOKMARKS_PANEL_VISIBLE_BUT_SHOULD_NOT = "i18n_txt_rpt_pdf_bookmarks_panel_visible_but_should_not";

    /// <summary>
    /// From here on, each key names one document condition, such as a required password or one
    /// denied permission; nothing in this class ties a key to a check.
    /// </summary>
    public const String I18N_TXT_RPT_PDF_DOCUMENT_REQUIRES_PASSWORD = "i18n_txt_rpt_pdf_document_requires_password";
    public const String I18N_TXT_RPT_PDF_DOCUMENT_DENIES_COMMENTING = "i18n_txt_rpt_pdf_document_denies_commenting";
    public const String I18N_TXT_RPT_PDF_DOCUMENT_DENIES_COPYCONTENT = "i18n_txt_rpt_pdf_document_denies_copycontent";
    public const String I18N_TXT_RPT_PDF_DOCUMENT_DENIES_ASSEMBLE_DOCUMENT = "i18n_txt_rpt_pdf_document_denies_assemble_document";
    public const String I18N_TXT_RPT_PDF_DOCUMENT_DENIES_PRINTING = "i18n_txt_rpt_pdf_document_denies_printing";
    public const String I18N_TXT_RPT_PDF_DOCUMENT_DENIES_MODIFYCONTENT = "i18n_txt_rpt_pdf_document_denies_modifycontent";
    public const String I18N_TXT_RPT_PDF_DOCUMENT_DENIES_FILLANDSIGN = "i18n_txt_rpt_pdf_document_denies_fillandsign";
    public const String I18N_TXT_RPT_PDF_DOCUMENT_DENIES_ACCESSIBILITY = "i18n_txt_rpt_pdf_document_denies_accessibility";
    public const String I18N_TXT_RPT_PDF_DOCUMENT_IS_ENCRYPTED = "i18n_txt_rpt_pdf_document_is_encrypted";
    public const String I18N_TXT_RPT_PDF_DOCUMENT_HAS_OWNERPW = "i18n_txt_rpt_pdf_document_has_ownerpw";
    public const String I18N_TXT_RPT_PDF_PROTECTION_FOUND = "i18n_txt_rpt_pdf_protection_found";
    public const String I18N_TXT_RPT_PDF_PORTFOLIO_FOUND = "i18n_txt_rpt_pdf_portfolio_found";
    public const String I18N_TXT_RPT_PDF_INVALID_ATTACHMENTS_FOUND = "i18n_txt_rpt_pdf_invalid_attachments_found";
    public const String I18N_TXT_RPT_PDF_NO_TEXT_ANNOTATION = "i18n_txt_rpt_pdf_no_text_annotation";
    public const String I18N_TXT_RPT_PDF_CORRUPTED_OR_INVALID = "i18n_txt_rpt_pdf_corrupted_or_invalid";
    public const String I18N_TXT_RPT_PDF_CORRUPTED_OR_INVALID_PAGE = "i18n_txt_rpt_pdf_corrupted_or_invalid_page";
    public const String I18N_TXT_RPT_PDF_IS_PDFA = "i18n_txt_rpt_pdf_is_pdfa";
    public const String I18N_TXT_RPT_PDF_HYPERLINK_FORMAT_PROBLEM = "i18n_txt_rpt_pdf_hyperlink_format_problem";
    public const String I18N_TXT_RPT_PDF_BOOKMARK_FORMAT_PROBLEM = "i18n_txt_rpt_pdf_bookmark_format_problem";
    public const String I18N_TXT_RPT_PDF_WITHOUT_TEXT = "i18n_txt_rpt_pdf_without_text";

    public const String I18N_TXT_RPT_PDF_NEES_MISSING_LINK = "i18n_txt_rpt_pdf_nees_missing_link";

    public const String I18N_TXT_RPT_PDF_BOOKMARK_THRESHOLD = "i18n_txt_rpt_pdf_bookmark_threshold";
    public const String I18N_TXT_RPT_PDF_BOOKMARKS_TOTAL = "i18n_txt_rpt_pdf_bookmarks_total";
    public const String I18N_TXT_RPT_PDF_LINKS_TOTAL = "i18n_txt_rpt_pdf_links_total";
    public const String I18N_TXT_RPT_PDF_WITH_BOOKMARKS = "i18n_txt_rpt_pdf_with_bookmarks";

    /// <summary>
    /// Unlike its neighbours, this value has no "pdf" segment, so a search for the
    /// "i18n_txt_rpt_pdf_" prefix will not find it.
    /// </summary>
    public const String I18N_TXT_RPT_ISSUES_FOUND = "i18n_txt_rpt_issues_found";

    public const String I18N_TXT_RPT_PDF_ERROR_READING_FORM_FIELD = "i18n_txt_rpt_pdf_error_reading_form_field";
    public const String I18N_TXT_RPT_PDF_FORM_HAS_NO_FIELDS = "i18n_txt_rpt_pdf_form_has_no_fields";
    public const String I18N_TXT_RPT_PDF_NOT_A_FORM = "i18n_txt_rpt_pdf_not_a_form";
    public const String I18N_TXT_RPT_PDF_FORM_FIELD_NOT_FOUND = "i18n_txt_rpt_pdf_form_field_not_found";

    #endregion

    #region Hardcoded Text

    /// <summary>
    /// A literal message rather than a key: the text itself is the value, so changing it changes
    /// the wording directly, and it follows none of the key patterns above.
    /// </summary>
    public const String TXT_COULD_NOT_OPEN_DOCUMENT = "Could not open document";

    #endregion

    #region Resource keys

    /// <summary>
    /// These keys are prefixed "r_", while the rest of this region uses the "i18n_" prefix, so the
    /// prefix, not the region, tells the two kinds apart.
    /// </summary>
    public const String R_PDF_CONTENT_STREAM_ANALYSIS = "r_pdf_content_stream_analysis";
    public const String R_PDF_USE_PDFIUM_FALLBACK = "r_pdf_use_pdfium_fallback";
    public const String R_PDF_TYPE_3_FONT_DETECTION = "r_pdf_type_3_font_detection";
    public const String R_PDFIUM_MAX_RESOURCE_DEPTH = "r_pdfium_max_resource_depth";
    public const String R_M2_M3_TOCSIES = "r_m2_m3_tocsies";

    /// <summary>
    /// The next ten keys use "i18n_txt_" without the "rpt_pdf" part, even though they sit with the
    /// resource keys.
    /// </summary>
    public const String I18N_TXT_MARGIN_LEFT = "i18n_txt_margin_left";
    public const String I18N_TXT_MARGIN_RIGHT = "i18n_txt_margin_right";
    public const String I18N_TXT_MARGIN_TOP = "i18n_txt_margin_ltop";
    public const String I18N_TXT_MARGIN_BOTTOM = "i18n_txt_margin_bottom";
    public const String I18N_TXT_MARGIN_ERROR = "i18n_txt_margin_error";
    public const String I18N_TXT_FONT_SIZE_ERROR = "i18n_txt_font_size_error";
    public const String I18N_TXT_FONT_COLOR_TEXT_ERROR = "i18n_txt_font_color_text_error";
    public const String I18N_TXT_FONT_COLOR_HYPERLINK_ERROR = "i18n_txt_font_color_hyperlink_error";
    public const String I18N_TXT_FONT_SIZE_PARAMETER_ERROR = "i18n_txt_font_size_parameter_error";
    public const String I18N_TXT_COLOR_PARAMETER_ERROR = "i18n_txt_color_parameter_error";
    /// <summary>
    /// These two pair with I18N_TXT_RPT_PDF_BOOKMARK_THRESHOLD and I18N_TXT_RPT_PDF_WITH_BOOKMARKS
    /// in the I18N region and follow the same lower-case-name rule.
    /// </summary>
    public const String I18N_TXT_RPT_PDF_LINK_THRESHOLD = "i18n_txt_rpt_pdf_link_threshold";
    public const String I18N_TXT_RPT_PDF_WITH_LINKS = "i18n_txt_rpt_pdf_with_links";

    #endregion
}
