/*
 * Defines the names of the parameters that actions read from their input as string constants, so
 * each reference spells a name the same way. Each value is the constant's name in lower snake
 * case, for example SaveResultToFile is save_result_to_file. Because they are const, changing a
 * value means rebuilding every assembly that uses it.
 */
using System;

namespace Zalvavia.Workflow.Extension.OfficeDocuments
{
    public static class ParameterNames
    {
        public const string Address = "address";
        public const string BackgroundColor = "background_color";
        /// <summary>
        /// The side names top, right, bottom, left and diagonal are defined as constants in
        /// WorkflowExtensionOfficeDocuments, and LocalDef has an error key for an unknown border.
        /// </summary>
        public const string Border = "border";
        public const string BorderColor = "border_color";
        public const string BorderDiagonalDrawDown = "border_diagonal_draw_down";
        public const string BorderDiagonalDrawUp = "border_diagonal_draw_up";
        public const string BorderStyle = "border_style";
        public const string BorderWidth = "border_width";
        public const string CalculateFormulas = "calculate_formulas";
        public const string CleanCellValues = "clean_cell_values";
        public const string Column = "column";
        public const string ColumnFrom = "column_from";
        public const string ColumnTo = "column_to";
        public const string CreateIfNotExists = "create_if_not_exists";
        public const string FilePath = "file_path";
        public const string FontColor = "font_color";
        public const string FontName = "font_name";
        public const string FontSize = "font_size";
        public const string HorizontalAlignment = "horizontal_alignment";
        public const string Hyperlink = "hyperlink";
        public const string ImageId = "image_id";
        public const string ImagePath = "image_path";
        public const string IncludeOriginalXml = "include_original_xml";
        public const string IncludeSplText = "include_spl_text";
        public const string Index = "index";
        public const string IsBold = "is_bold";
        public const string IsItalic = "is_italic";
        public const string IsStrikethrough = "is_strikethrough";
        public const string IsUnderlined = "is_underlined";
        public const string LimitToStyle = "limit_to_style";
        /// <summary>
        /// The extension class defines append, insert and replace as the mode strings, and LocalDef
        /// has an error key for an unknown mode.
        /// </summary>
        public const string Mode = "mode";
        public const string NumberFormat = "number_format";
        public const string PreserveSpaces = "preserve_spaces";
        public const string ReportError = "report_error";
        public const string RichText = "rich_text";
        public const string Row = "row";
        public const string RowFrom = "row_from";
        public const string RowTo = "row_to";
        public const string SaveAs = "save_as";
        public const string SaveErrorTo = "save_error_to";
        public const string SaveExternalReferencesTo = "save_external_references_to";
        /// <summary>
        /// save_result_to and save_result_to_file differ only by the _file suffix and are two
        /// distinct names.
        /// </summary>
        public const string SaveResultTo = "save_result_to";
        public const string SaveResultToFile = "save_result_to_file";
        public const string SaveRichTextTo = "save_rich_text_to";
        public const string SaveSuccessTo = "save_success_to";
        public const string SizeHeight = "size_height";
        public const string SizeWidth = "size_width";
        public const string Text = "text";
        public const string Value = "value";
        public const string VerticalAlignment = "vertical_alignment";
        /// <summary>
        /// worksheet and worksheets differ only by the final s, so a one-letter slip names the
        /// other existing parameter rather than an unknown one.
        /// </summary>
        public const string Worksheet = "worksheet";
        public const string Worksheets = "worksheets";
        public const string WorksheetsSeparator = "worksheets_separator";
        public const string WrapText = "wrap_text";
    }
}
