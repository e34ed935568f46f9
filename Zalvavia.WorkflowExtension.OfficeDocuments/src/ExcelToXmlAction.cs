/*
 * Converts a cached spreadsheet into an XML string of its non-empty cell values, which is stored
 * in a workflow variable, written to a file, or both. Execute reads every parameter first, flags
 * success, gets the package from the document manager, narrows the worksheets by name, then walks
 * each sheet's row and column range cell by cell. The output nests a root element, a sheet element
 * per worksheet with a name attribute, row elements with an id attribute, and item elements that
 * hold the text and carry a column attribute. A failure before the result is stored goes to
 * HandleError and returns, so nothing is saved.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;

using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.OfficeDocuments
{
    public class ExcelToXmlAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly IDocumentManager _documentManager;

        /// <summary>
        /// Names of the parameters Execute reads. When address is given, it takes precedence over
        /// the four row and column bounds.
        /// </summary>
        public IEnumerable<string> Parameters { get; } = new HashSet<string>
            { "save_error_to", "save_success_to", "report_error",
              "save_result_to", "save_result_to_file", "file_path", "row_from", "row_to",
              "column_from", "column_to", "address", "worksheets", "worksheets_separator",
              "clean_cell_values"
            };

        public ExcelToXmlAction(IWorkflowEngine engine, IDocumentManager documentManager)
        {
            _engine = engine;
            _documentManager = documentManager;
        }

        public string Id => ActionIds.ExcelToXml.ToString();

        public string Category => "Office Documents";

        public string Subject => "Excel spreadsheet documents";

        public string Name => "Excel to XML";

        public string LicenseKey => "General";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            var saveErrorTo = parameters.GetParameterResolved("save_error_to", false, string.Empty);
            var saveSuccessTo = parameters.GetParameterResolved("save_success_to", false, string.Empty);
            var reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));
            var saveResultTo = parameters.GetParameterResolved("save_result_to", false, string.Empty);
            var saveResultToFile = parameters.GetParameterResolved("save_result_to_file", false, string.Empty).Trim();
            var filePath = parameters.GetParameterResolved("file_path", false, string.Empty);
            var worksheetsString = parameters.GetParameterResolved("worksheets", false, string.Empty);
            var worksheetsSeparator = parameters.GetParameterResolved("worksheets_separator", false, string.Empty);
            var rowFrom = parameters.GetParameterResolved("row_from", false, string.Empty);
            var rowTo = parameters.GetParameterResolved("row_to", false, string.Empty);
            var columnFrom = parameters.GetParameterResolved("column_from", false, string.Empty);
            var columnTo = parameters.GetParameterResolved("column_to", false, string.Empty);
            var address = parameters.GetParameterResolved("address", false, string.Empty);
            var cleanUpCellValues = _engine.BoolFromString(parameters.GetParameterResolved("clean_cell_values", false, "false"));

            // Success is flagged before any work is done, and every failure path below passes the
            // same variable names to HandleError.
            if (!string.IsNullOrEmpty(saveSuccessTo))
                _engine.SetVariable(saveSuccessTo, true);

            OfficeOpenXml.ExcelPackage excelPackage;
            IEnumerable<OfficeOpenXml.ExcelWorksheet> worksheets;
            try
            {
                excelPackage = _documentManager.GetPackageFromCache(filePath);
            }
            catch (Exception e)
            {
                _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, e.Message, e);

                return;
            }
            var sheetList = new List<string>();
            char separator;
            // An empty separator means a comma. char.Parse throws unless the text is exactly one
            // character, so a separator of ";;" is reported as an error.
            if (string.IsNullOrEmpty(worksheetsSeparator))
                separator = ',';
            else
                try
                {
                    separator = char.Parse(worksheetsSeparator);
                }
                catch (Exception e)
                {
                    _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, e.Message, e);
                    return;
                }
            if (!string.IsNullOrEmpty(worksheetsString))
            {
                // Pieces are not trimmed, so with "Sheet1, Sheet2" and a comma separator the
                // second name is " Sheet2", leading space included.
                sheetList.AddRange(worksheetsString.Split(separator));

                // Filtering the workbook's sheets keeps workbook order rather than the order the
                // names were listed in. ToList materializes the matches, so the count check and
                // the later loop see the same set.
                worksheets = excelPackage.Workbook.Worksheets.Where(sheet => sheetList.Contains(sheet.Name)).ToList();
                try
                {
                    // Fewer matches than requested names means some name was not found. The
                    // missing names are joined by the separator with a space on each side, for
                    // example "A , C".
                    if (worksheets.Count() < sheetList.Count)
                    {
                        var allWorksheets = worksheets.Select(w => w.Name).ToList();
                        var worksheetsNotFound =
                            string.Join($" {separator} ", sheetList.Where(sheet => !allWorksheets.Contains(sheet)).ToArray());
                        throw new ArgumentException($"{string.Format(_engine.Localization.GetWithDefault("i18n_office_error_worksheet_not_found", "The worksheet/s [{0}] were not found in the excel file.", null), worksheetsNotFound)}");
                    }
                }
                catch (Exception e)
                {
                    // Only the localized message is passed here; no exception object goes with it.
                    _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, e.Message, null);
                    return;
                }
            }
            else
                worksheets = excelPackage.Workbook.Worksheets;

            // Blank text yields the default. Text that cannot be parsed is rethrown as a
            // FormatException that names the input, and the per-sheet catch below reports it.
            int GetIntegerValue(string intString, int defaultValue)
            {
                if (string.IsNullOrEmpty(intString))
                    return defaultValue;
                try
                {
                    return int.Parse(intString);
                }
                catch (Exception ex)
                {
                    throw new FormatException("Unable to convert the string '" + intString + "' to an integer.", ex);
                }
            }

            var xmlDocument = new XmlDocument();
            xmlDocument.AppendChild(xmlDocument.CreateElement("root"));
            foreach (var worksheet in worksheets)
            {
                var sheetElement = xmlDocument.Child("sheet", "", xmlDocument.Attr("name", worksheet.Name));

                int RowStart, RowEnd, ColumnStart, ColumnEnd;

                try
                {
                    // With no address, a missing start defaults to 1 and a missing end to the used
                    // range's last row or column; a sheet with no Dimension ends at 1. Example:
                    // used range A1:C10 and only row_from=3 gives rows 3 to 10 and columns 1 to 3.
                    if (string.IsNullOrEmpty(address))
                    {
                        RowStart = GetIntegerValue(rowFrom, 1);
                        ColumnStart = GetIntegerValue(columnFrom, 1);
                        RowEnd = GetIntegerValue(rowTo, worksheet.Dimension?.End.Row ?? 1);
                        ColumnEnd = GetIntegerValue(columnTo, worksheet.Dimension?.End.Column ?? 1);
                    }
                    else
                    {
                        // The address is resolved again for each worksheet, so the same range,
                        // such as B2:D5, is read from every selected sheet.
                        var range = (OfficeOpenXml.ExcelAddressBase)worksheet.Cells[address];
                        RowStart = range.Start.Row;
                        ColumnStart = range.Start.Column;
                        RowEnd = range.End.Row;
                        ColumnEnd = range.End.Column;
                    }
                }
                catch (Exception e)
                {
                    _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, e.Message, e);
                    return;
                }

                // If a start is past its end, the loop body never runs and the sheet element stays
                // empty.
                for (var r = RowStart; r <= RowEnd; r++)
                {
                    var rowElement = xmlDocument.Child("row", "", xmlDocument.Attr("id", r.ToString()));

                    for (var c = ColumnStart; c <= ColumnEnd; c++)
                    {
                        try
                        {
                            // Empty cells have a null Value and are skipped, so item elements
                            // appear only for cells that have content.
                            var currentValue = worksheet.Cells[r, c].Value?.ToString();
                            if (currentValue == null)
                                continue;
                            if (cleanUpCellValues)
                                currentValue = currentValue.Trim().Replace("  ", " ");
                            rowElement.AppendChild(xmlDocument.Child("item", currentValue,
                                xmlDocument.Attr("column", c.ToString())));
                        }
                        catch (Exception e)
                        {
                            _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, e.Message, e);
                            return;
                        }
                    }

                    // Rows with no kept cells are left out, while sheet elements are appended even
                    // when they end up empty.
                    if (rowElement.HasChildNodes)
                        sheetElement.AppendChild(rowElement);
                }

                xmlDocument.DocumentElement?.AppendChild(sheetElement);
            }

            // The variable is set before the file is written, so a failed save still leaves the
            // variable holding the XML.
            if (!string.IsNullOrEmpty(saveResultTo))
                _engine.SetVariableWithIndirection(saveResultTo, xmlDocument.OuterXml);

            if (!string.IsNullOrEmpty(saveResultToFile))
            {
                // A save failure is reported but needs no return, because this is the last step.
                try { xmlDocument.Save(saveResultToFile); }
                catch (Exception e)
                {
                    _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, e.Message, e);
                }
            }
        }
    }
}
