/*
 * Serializable snapshot of one EPPlus rich-text run, written as a "Segment" XML element.
 * CreateFrom copies formatting and text from an ExcelRichText; MergeInto writes a segment back
 * onto an existing ExcelRichText, converting the color string through ToSystemDrawingColor with
 * the run's current color and the localization service.
 */
using System;
using System.Xml.Serialization;
using OfficeOpenXml.Style;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.OfficeDocuments
{
    [Serializable]
    [XmlType("Segment")]
    public class RichTextSegment
    {
        /// <summary>
        /// Set from the index argument of CreateFrom; MergeInto does not write it back.
        /// </summary>
        public int Index { get; set; }

        public string FontName { get; set; }

        public bool IsBold { get; set; }

        public string FontColor { get; set; }

        public bool IsItalic { get; set; }

        public bool IsUnderlined { get; set; }

        public bool IsStrikethrough { get; set; }

        public float FontSize { get; set; }

        public ExcelVerticalAlignmentFont VerticalAlignment { get; set; }

        public string Text { get; set; }

        /// <summary>
        /// Serialized as the xml:space attribute, so XML readers keep leading and trailing spaces
        /// in Text.
        /// </summary>
        [XmlAttribute("space", Namespace = "http://www.w3.org/XML/1998/namespace")]
        public string PreserveSpaces { get; set; } = "preserve";

        public void MergeInto(ExcelRichText excelRichText, IWorkflowEngineLocalization localization)
        {
            excelRichText.Bold = IsBold;
            excelRichText.Color = FontColor.ToSystemDrawingColor(excelRichText.Color, localization);
            excelRichText.FontName = FontName;
            excelRichText.Italic = IsItalic;
            // Only the exact string "preserve" turns PreserveSpace on; "default" or any other
            // value turns it off.
            excelRichText.PreserveSpace = PreserveSpaces.Equals("preserve");
            excelRichText.Size = FontSize;
            excelRichText.Strike = IsStrikethrough;
            excelRichText.UnderLine = IsUnderlined;
            excelRichText.VerticalAlign = VerticalAlignment;
            excelRichText.Text = Text;
        }

        /// <summary>
        /// Index defaults to 0 unless the caller passes the run's position.
        /// </summary>
        public static RichTextSegment CreateFrom(ExcelRichText excelRichText, int index = 0)
        {
            return new RichTextSegment
            {
                Index = index,
                IsBold = excelRichText.Bold,
                FontColor = ColorExtensions.ToString(excelRichText.Color, null),
                FontName = excelRichText.FontName,
                IsItalic = excelRichText.Italic,
                FontSize = excelRichText.Size,
                IsStrikethrough = excelRichText.Strike,
                IsUnderlined = excelRichText.UnderLine,
                VerticalAlignment = excelRichText.VerticalAlign,
                PreserveSpaces = excelRichText.PreserveSpace ? "preserve" : "default",
                Text = excelRichText.Text
            };
        }
    }
}
