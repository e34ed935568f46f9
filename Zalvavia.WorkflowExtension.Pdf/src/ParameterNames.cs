/*
 * Maps readable C# names to the lower-case, underscore-separated strings that serve as parameter
 * names, so code can refer to a parameter through a constant instead of repeating the literal.
 * Every member is a public const, so its value is copied into each calling assembly at compile
 * time, and a changed value takes effect there only after a rebuild. Entries are listed in ordinal
 * order of their C# names. Only the string value exists at run time, so renaming a constant
 * changes nothing that compares names.
 */
namespace Zalvavia.Workflow.Extension.Pdf;

public static class ParameterNames
{
    /// <summary>
    /// Each value is the name split before every capital, lower-cased and joined with underscores:
    /// ActionTypes gives "action_types", and BookmarksMinCount gives "bookmarks_min_count".
    /// </summary>
    public const String ActionTypes = "action_types";
    public const String AllowMix = "allow_mix";
    public const String AllowSinglePageLayout = "allow_single_page_layout";
    public const String AnnotationTypes = "annotation_types";
    public const String BookmarkLevel = "bookmark_level";
    public const String BookmarksMinCount = "bookmarks_min_count";
    public const String CaseSensitive = "case_sensitive";
    public const String CheckForDocumentLevelJavascript = "check_for_document_level_javascript";
    public const String CheckMode = "check_mode";
    public const String CheckType = "check_type";
    public const String CheckValidity = "check_validity";
    public const String ColorForHyperlinks = "color_for_hyperlinks";
    public const String ColorForText = "color_for_text";
    public const String ColorTolerance = "color_tolerance";
    public const String CompressionName = "compression_name";
    public const String DeepTreeScan = "deep_tree_scan";
    public const String DestinationPattern = "destination_pattern";
    public const String ErrorMessage = "error_message";
    public const String ExcludeDocumentActionScripts = "exclude_document_action_scripts";
    public const String ExpectedState = "expected_state";
    public const String FallbackVersion = "fallback_version";

    public const String FastSkippingMode = "fast_skipping_mode";
    
    public const String FieldName = "field_name";
    public const String FindPortfoliosOnly = "find_portfolios_only";
    public const String ForbidLinksToAddInfo = "forbid_links_to_add_info";
    
    public const String FullSearch = "full_search";
    public const String HeaderAndCatalog = "header_and_catalog";
    /// <summary>
    /// A digit stays with the letter before it: HeightA4 gives "height_a4", not "height_a_4", and
    /// the same holds for WidthA4.
    /// </summary>
    public const String HeightA4 = "height_a4";
    public const String HeightLetter = "height_letter";
    public const String HideFindings = "hide_findings";
    public const String IgnoreAnnotationTypes = "ignore_annotation_types";
    public const String IgnoreFileList = "ignore_file_list";
    public const String IgnoreImages = "ignore_images";
    public const String IgnoreJsLeftovers = "ignore_js_leftovers";
    public const String IncludeDetails = "include_details";
    public const String IncludeEncrypted = "include_encrypted";
    public const String IncludeScaledSize = "include_scaled_size";
    public const String InvalidEmbeddedFileTypes = "invalid_embedded_file_types";
    public const String InvalidLinkSyntax = "invalid_link_syntax";
    public const String ItemName = "item_name";
    public const String ItemValue = "item_value";
    public const String KeepCache = "keep_cache";
    public const String LinkType = "link_type";
    public const String MarginBottom = "margin_bottom";
    public const String MarginLeft = "margin_left";
    public const String MarginRight = "margin_right";
    public const String MarginTop = "margin_top";
    public const String MetadataItemName = "metadata_item_name";
    public const String MinFontSize = "min_font_size";
    public const String MinTextLength = "min_text_length";
    public const String Options = "options";
    public const String PageNumber = "page_number";
    public const String PageThreshold = "page_threshold";
    public const String Pages = "pages";
    /// <summary>
    /// This is the shortest value, and it is also the start of "pdf_a_compliance", so any prefix or
    /// StartsWith match on "pdf" hits both, while an exact comparison keeps them apart.
    /// </summary>
    public const String Pdf = "pdf";
    /// <summary>
    /// The lone capital A becomes its own word, giving "pdf_a_compliance".
    /// </summary>
    public const String PdfACompliance = "pdf_a_compliance";
    public const String Position = "position";
    public const String ProcessMultiActions = "process_multi_actions";
    public const String RandomSelection = "random_selection";
    public const String RandomTextMaxLength = "random_text_max_length";
    public const String RandomTextMinLength = "random_text_min_length";
    public const String RectHeight = "rect_height";
    public const String RectLeft = "rect_left";
    public const String RectTop = "rect_top";
    public const String RectWidth = "rect_width";
    public const String RectifyHyperlinkColor = "rectify_hyperlink_color";
    public const String RectifyTextColor = "rectify_text_color";
    public const String RegexPdfSubtype = "regex_pdf_subtype";
    public const String ReloadList = "reload_list";
    public const String ReplaceInvalidXmlCharsWith = "replace_invalid_xml_chars_with";
    /// <summary>
    /// ReportError and ReportErrors differ by one trailing s in both name and value, so picking the
    /// wrong one silently names a different parameter; SaveErrorTo and SaveErrorsTo are the same
    /// kind of pair.
    /// </summary>
    public const String ReportError = "report_error";
    public const String ReportErrors = "report_errors";
    public const String ReportText = "report_text";
    public const String RequireBookmarks = "require_bookmarks";
    public const String SaveAsXml = "save_as_xml";
    public const String SaveCharCountTo = "save_char_count_to";
    public const String SaveCountTo = "save_count_to";
    public const String SaveDetailsTo = "save_details_to";
    public const String SaveDetailsToFile = "save_details_to_file";
    public const String SaveDocsWithYappErrorsTo = "save_docs_with_yapp_errors_to";
    public const String SaveErrorTo = "save_error_to";
    public const String SaveErrorsTo = "save_errors_to";
    public const String SaveLayoutTo = "save_layout_to";
    public const String SaveMagnificationTo = "save_magnification_to";
    public const String SaveMatchingCountTo = "save_matching_count_to";
    /// <summary>
    /// This value writes "navigationmode" as one word, whereas the split-at-capitals rule would
    /// give "save_navigation_mode_to", so use the literal as written.
    /// </summary>
    public const String SaveNavigationModeTo = "save_navigationmode_to";
    /// <summary>
    /// These are three related keys: "save_result_to", "save_result_to_file" and
    /// "save_result_to_var". The shortest is a prefix of the other two, so only exact matching
    /// separates them.
    /// </summary>
    public const String SaveResultTo = "save_result_to";
    public const String SaveResultToFile = "save_result_to_file";
    public const String SaveResultToVar = "save_result_to_var";
    public const String SaveSuccessTo = "save_success_to";
    public const String SaveTextToFile = "save_text_to_file";
    public const String SaveTextToVar = "save_text_to_var";
    public const String SaveToFile = "save_to_file";
    public const String SaveToVar = "save_to_var";
    public const String SaveTrailerErrorTo = "save_trailer_error_to";
    public const String SaveValueAsMemoryXml = "save_value_as_memory_xml";
    public const String SaveValueTo = "save_value_to";
    public const String SaveValueToFile = "save_value_to_file";
    /// <summary>
    /// This value spells out "variable" where SaveResultToVar, SaveTextToVar and SaveToVar use
    /// "var", so the suffix cannot be assumed from the neighbours.
    /// </summary>
    public const String SaveValueToVariable = "save_value_to_variable";
    public const String ScannedOnly = "scanned_only";
    public const String SearchJavascriptFor = "search_javascript_for";
    public const String Separator = "separator";
    public const String ShowIgnored = "show_ignored";
    public const String ShowInReport = "show_in_report";
    public const String SkipPageCheck = "skip_page_check";
    public const String SpecVersions = "spec_versions";
    public const String StrictNeesMode = "strict_nees_mode";
    /// <summary>
    /// As with Pdf, "text" is the start of "text_length", so only an exact comparison keeps Text
    /// and TextLength apart.
    /// </summary>
    public const String Text = "text";
    public const String TextLength = "text_length";
    /// <summary>
    /// Threshold is the bare form; PageThreshold ("page_threshold") is a separate key, not a
    /// variant of it.
    /// </summary>
    public const String Threshold = "threshold";    
    public const String TocFile = "toc_file";
    public const String Tolerance = "tolerance";
    public const String TypeList = "type_list";
    public const String UseScaledSize = "use_scaled_size";
    public const String UseSubreportOutput = "use_subreport_output";
    public const String ValidFontsList = "valid_fonts_list";
    public const String VersionList = "version_list";
    public const String WarnIfLessCharsFound = "warn_if_less_chars_found";
    public const String WeblinkPattern = "weblink_pattern";
    public const String WidthA4 = "width_a4";
    public const String WidthLetter = "width_letter";
    public const String WithoutFields = "without_fields";
    /// <summary>
    /// New keys go where their C# name falls in this ordinal order, which keeps near-duplicates
    /// such as ReportError and ReportErrors next to each other.
    /// </summary>
    public const String XfaCorruption = "xfa_corruption";
}
