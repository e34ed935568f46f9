/*
 * Writes a value, formula or rich text into the cells addressed by the action's parameters, and
 * can recalculate the workbook afterwards. The target range comes from the document manager.
 * Lookup errors and rich-text parsing errors go to HandleError and stop the action. Plain values
 * and formulas are assigned to the whole range at once. Rich text replaces the range's rich-text
 * collection with one run per deserialized segment.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using OfficeOpenXml;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using System;

namespace Zalvavia.Workflow.Extension.OfficeDocuments
{
    public class SetCellContentAction : IWorkflowExtensionAction
    {
        readonly IWorkflowEngine _engine;
        private readonly IDocumentManager _documentManager;

        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            "save_error_to",
            "save_success_to",
            "report_error",
            "file_path",
            "column",
            "row",
            "worksheet",
            "address",
            "value",
            "calculate_formulas",
            "rich_text"
        };

        public SetCellContentAction(IWorkflowEngine engine, IDocumentManager documentManager)
        {
            _engine = engine;
            _documentManager = documentManager;
        }

        public string Id => ActionIds.SetCellContent.ToString();

        public string Category => "Office Documents";

        public string Subject => "Excel spreadsheet documents";

        public string Name => "Set Cell Content";

        public string LicenseKey => "General";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            var saveErrorTo = parameters.GetParameterResolved("save_error_to");
            var saveSuccessTo = parameters.GetParameterResolved("save_success_to");
            var reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));
            var filePath = parameters.GetParameterResolved("file_path");
            var value = parameters.GetParameterResolved("value");
            var calculateFormulas = _engine.BoolFromString(parameters.GetParameterResolved("calculate_formulas", false, "false"));
            var richText = parameters.GetParameterResolved("rich_text");
            if (!string.IsNullOrEmpty(saveSuccessTo))
            {
                _engine.SetVariable(saveSuccessTo, true);
            }

            ExcelRange ranges;

            try
            {
                // Column, row, worksheet and address are not read here; they reach the document
                // manager through the whole parameter set.
                ranges = _documentManager.GetAddressedCells(parameters);
            }
            catch (Exception exception)
            {
                _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, exception.Message, exception);
                return;
            }

            if (string.IsNullOrEmpty(richText))
            {
                // A leading '=' marks a formula and is stripped, so "=SUM(A1:A3)" sets the formula
                // "SUM(A1:A3)"; any other text is stored as a string value.
                if (value.StartsWith('='))
                {
                    ranges.Formula = value[1..];
                }
                else
                {
                    ranges.Value = value;
                }
            }
            else
            {
                XmlSerializer xmlSerializer = new XmlSerializer(typeof(List<RichTextSegment>));
                // The engine's parsed document is used first; when it has no root element, the raw
                // text is deserialized directly instead.
                var document = _engine.GetXmlDocument(richText);
                List<RichTextSegment> textSegments;

                try
                {
                    if (document?.DocumentElement != null)
                    {
                        using XmlNodeReader reader = new XmlNodeReader(document.DocumentElement);
                        textSegments = (List<RichTextSegment>)xmlSerializer.Deserialize(reader);
                    }
                    else
                    {
                        using StringReader reader = new StringReader(richText);
                        textSegments = (List<RichTextSegment>)xmlSerializer.Deserialize(reader);
                    }
                }
                catch (Exception exception)
                {
                    _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, exception.Message, exception);
                    return;
                }

                // Existing runs are cleared first, so the cell's rich text is exactly the listed
                // segments, in order.
                ranges.IsRichText = true;
                ranges.RichText.Clear();

                // A null list leaves the range marked as rich text with no runs.
                foreach (var textSegment in textSegments ?? new List<RichTextSegment>())
                {
                    var text = ranges.RichText.Add(textSegment.Text);
                    // Each run is created with its segment's text and then handed to that
                    // segment's MergeInto together with the engine localization.
                    textSegment.MergeInto(text, _engine.Localization);
                }
            }

            if (calculateFormulas)
            {
                // Recalculation runs on the package for file_path after the write, so formulas set
                // above are evaluated as well.
                var package = _documentManager.GetPackageFromCache(filePath);
                package.Workbook.Calculate();
            }
        }
    }
}
