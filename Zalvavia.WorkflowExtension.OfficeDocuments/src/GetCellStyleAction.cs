/*
 * Describes one addressed cell's fill, borders, horizontal alignment and text wrapping as an XML
 * CellStyle document stored in a variable. The document manager finds the cell from the action's
 * parameters; a lookup failure goes to HandleError and stops the action. Colors are converted with
 * white passed as the fallback for the background and black for every border.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Xml.Linq;

using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using OfficeOpenXml.Style;

namespace Zalvavia.Workflow.Extension.OfficeDocuments
{
    public class GetCellStyleAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly IDocumentManager _documentManager;

        public IEnumerable<string> Parameters { get; } = new HashSet<string>
            { "save_error_to", "save_success_to", "report_error",
              "file_path", "column", "row",
              "worksheet", "address", "save_result_to"};

        public GetCellStyleAction(IWorkflowEngine engine, IDocumentManager documentManager)
        {
            _engine = engine;
            _documentManager = documentManager;
        }

        public string Id => ActionIds.GetCellStyle.ToString();

        public string Category => "Office Documents";

        public string Subject => "Excel spreadsheet documents";

        public string Name => "Get Cell Style";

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

            // Each border side becomes an element holding Style, the name of the border style enum
            // value, and Color, converted from the border's RGB.
            XElement GetBorderElement(string name, ExcelBorderItem border)
            {
                return new XElement(name,
                    new XElement("Style", border.Style.ToString()),
                    new XElement("Color", border.Color.Rgb.ToSystemDrawingColor(Color.Black, _engine.Localization).ToString(null))
                );
            }

            // The diagonal reuses the side shape and adds Up and Down flags, which XElement writes
            // as "true" or "false".
            var diagonalBorderElement = GetBorderElement("Diagonal", content.Style.Border.Diagonal);
            diagonalBorderElement.Add(
                new XElement("Up", content.Style.Border.DiagonalUp),
                new XElement("Down", content.Style.Border.DiagonalDown)
            );

            // The document's shape is a CellStyle element containing BackgroundColor; a Border
            // element with Top, Right, Bottom, Left and Diagonal; HorizontalAlignment as the enum
            // name; and WrapText as a lowercase boolean.
            var document = new XDocument(
                new XElement("CellStyle",
                    new XElement("BackgroundColor", content.Style.Fill.BackgroundColor.Rgb.ToSystemDrawingColor(Color.White, _engine.Localization).ToString(null)),
                    new XElement("Border",
                        GetBorderElement("Top", content.Style.Border.Top),
                        GetBorderElement("Right", content.Style.Border.Right),
                        GetBorderElement("Bottom", content.Style.Border.Bottom),
                        GetBorderElement("Left", content.Style.Border.Left),
                        diagonalBorderElement
                    ),
                    new XElement("HorizontalAlignment", content.Style.HorizontalAlignment),
                    new XElement("WrapText", content.Style.WrapText)
            ));
            // The document is built even when no result variable is named, but it is stored only
            // when one is.
            if (!string.IsNullOrEmpty(saveResultTo))
                _engine.SetVariableWithIndirection(saveResultTo, document.ToString());
        }
    }
}
