/*
 * Reads the value of one addressed cell into a variable. For a rich-text cell, it also stores an
 * XML list of the cell's formatted runs. The document manager locates the cell from the action's
 * parameters; if that fails, the error goes to HandleError and the action ends. Any run whose font
 * color, name or size is unset takes that property from the cell's own font style before the list
 * is serialized.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Xml.Serialization;

using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using OfficeOpenXml.Style;

namespace Zalvavia.Workflow.Extension.OfficeDocuments
{
    public class GetCellContentAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;

        private readonly IDocumentManager _documentManager;
        /// <summary>
        /// The serializer is built once and shared across calls, because constructing an
        /// XmlSerializer is costly.
        /// </summary>
        private static readonly XmlSerializer SegmentsSerializer = new XmlSerializer(typeof(List<RichTextSegment>));

        public IEnumerable<string> Parameters { get; } = new HashSet<string>
            { "save_error_to", "save_success_to", "report_error",
              "save_result_to", "file_path", "column", "row",
              "worksheet", "address", "save_rich_text_to"};

        public GetCellContentAction(IWorkflowEngine engine, IDocumentManager documentManager)
        {
            _engine = engine;
            _documentManager = documentManager;
        }

        public string Id => ActionIds.GetCellContent.ToString();

        public string Category => "Office Documents";

        public string Subject => "Excel spreadsheet documents";

        public string Name => "Get Cell Content";

        public string LicenseKey => "General";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            var saveErrorTo = parameters.GetParameterResolved("save_error_to", false, string.Empty);
            var saveSuccessTo = parameters.GetParameterResolved("save_success_to", false, string.Empty);
            var reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));
            var saveResultTo = parameters.GetParameterResolved("save_result_to", false, string.Empty);
            var saveRichTextTo = parameters.GetParameterResolved("save_rich_text_to", false, string.Empty);

            if (!string.IsNullOrEmpty(saveSuccessTo))
                _engine.SetVariable(saveSuccessTo, true);

            OfficeOpenXml.ExcelRange content;
            object value;

            try
            {
                content = _documentManager.GetAddressedCells(parameters);
            }
            catch (Exception e)
            {
                _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, e.Message, e);
                return;
            }

            // A null value becomes an empty string, so the stored value is never null.
            value = content.Value ?? string.Empty;

            // The value is stored as the raw object with SetVariable, whereas the rich-text result
            // goes through SetVariableWithIndirection.
            if (!string.IsNullOrEmpty(saveResultTo))
                _engine.SetVariable(saveResultTo, value);

            if (!string.IsNullOrEmpty(saveRichTextTo))
            {
                // For a plain cell, the rich-text variable is left unchanged.
                if (content.IsRichText)
                {
                    var segments = new List<RichTextSegment>(content.RichText.Count);
                    // index counts runs from 0 in cell order and is recorded on each segment.
                    var index = 0;
                    foreach (var text in content.RichText)
                    {
                        var segment = RichTextSegment.CreateFrom(text, index);
                        // A run color of "#00000000" is replaced by the cell's font color,
                        // converted with black passed as the fallback.
                        if ("#00000000".Equals(segment.FontColor))
                        {
                            segment.FontColor = content.Style.Font.Color.Rgb.ToSystemDrawingColor(Color.Black, _engine.Localization).ToString(null);
                        }

                        if (string.IsNullOrEmpty(segment.FontName))
                        {
                            segment.FontName = content.Style.Font.Name;
                        }

                        // A size within 0.00001 of zero counts as unset and takes the cell's font
                        // size instead.
                        if (Math.Abs(segment.FontSize) < 0.00001)
                        {
                            segment.FontSize = content.Style.Font.Size;
                        }

                        segments.Add(segment);
                        index++;
                    }

                    // The whole list is serialized into one string and stored under the rich-text
                    // variable.
                    using var writer = new StringWriter();
                    SegmentsSerializer.Serialize(writer, segments);
                    _engine.SetVariableWithIndirection(saveRichTextTo, writer.ToString());
                }
            }
        }
    }
}
