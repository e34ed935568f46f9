/*
 * Captures the font formatting and displayed text of one addressed cell as a single serialized
 * RichTextSegment, stored in a variable. The document manager finds the cell from the action's
 * parameters; if that lookup throws, HandleError receives the message and the action ends. The
 * segment has the same shape GetCellContentAction produces for rich-text runs, but it describes
 * the whole cell.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml.Serialization;

using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.OfficeDocuments
{
    public class GetCellFontStyleAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly IDocumentManager _documentManager;
        /// <summary>
        /// One serializer for a single segment is built once and shared across calls.
        /// </summary>
        private static readonly XmlSerializer SegmentSerializer = new XmlSerializer(typeof(RichTextSegment));

        public IEnumerable<string> Parameters { get; } = new HashSet<string>
            { "save_error_to", "save_success_to", "report_error",
              "file_path", "column", "row",
              "worksheet", "address", "save_result_to"};

        public GetCellFontStyleAction(IWorkflowEngine engine, IDocumentManager documentManager)
        {
            _engine = engine;
            _documentManager = documentManager;
        }

        public string Id => ActionIds.GetCellFontStyle.ToString();

        public string Category => "Office Documents";

        public string Subject => "Excel spreadsheet documents";

        public string Name => "Get Cell Font Style";

        public string LicenseKey => "General";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            var saveErrorTo = parameters.GetParameterResolved("save_error_to", false, string.Empty);
            var saveSuccessTo = parameters.GetParameterResolved("save_success_to", false, string.Empty);
            var reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));
            var saveResultTo = parameters.GetParameterResolved("save_result_to", false, string.Empty);

            if (!string.IsNullOrEmpty(saveSuccessTo))
                _engine.SetVariable(saveSuccessTo, true);

            OfficeOpenXml.ExcelRange content;

            try
            {
                content = _documentManager.GetAddressedCells(parameters);
            }
            catch (Exception e)
            {
                _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, e.Message, e);
                return;
            }

            // Index -1 sets this apart from the 0-based run indices in GetCellContentAction, and
            // the color is converted with black as the fallback. Text is the cell's formatted
            // display text, not its raw value.
            var segment = new RichTextSegment
            {
                FontColor = content.Style.Font.Color.Rgb.ToSystemDrawingColor(Color.Black, _engine.Localization).ToString(null),
                FontName = content.Style.Font.Name,
                FontSize = content.Style.Font.Size,
                Index = -1,
                IsBold = content.Style.Font.Bold,
                IsItalic = content.Style.Font.Italic,
                IsStrikethrough = content.Style.Font.Strike,
                IsUnderlined = content.Style.Font.UnderLine,
                PreserveSpaces = "preserve",
                Text = content.Text,
                VerticalAlignment = content.Style.Font.VerticalAlign
            };
            using var writer = new StringWriter();
            // Serialization runs even when no result variable is named; in that case the string is
            // discarded.
            SegmentSerializer.Serialize(writer, segment);
            if (!string.IsNullOrEmpty(saveResultTo))
                _engine.SetVariableWithIndirection(saveResultTo, writer.ToString());
        }
    }
}
