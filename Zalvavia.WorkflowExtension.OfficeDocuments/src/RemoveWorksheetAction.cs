/*
 * Deletes one named worksheet from an Excel package that the document manager returns for a file
 * path. The success variable is set up front. Each failure (no worksheet name, a failed package
 * lookup, no sheet with that name) goes to the engine's HandleError, and the method returns
 * without deleting anything. The deletion only changes the package object and nothing is written
 * to disk here, so a save step such as the save action must follow for it to last.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using OfficeOpenXml;
using System.Collections.Generic;
using System.Linq;
using System;

namespace Zalvavia.Workflow.Extension.OfficeDocuments
{
    public class RemoveWorksheetAction :IWorkflowExtensionAction
    {
        readonly IWorkflowEngine _engine;
        private readonly IDocumentManager _documentManager;

        /// <summary>
        /// Parameter names this action accepts; report_error resolves to "false" when it is not
        /// given.
        /// </summary>
        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            "save_error_to",
            "save_success_to",
            "report_error",
            "file_path",
            "worksheet"
        };

        public RemoveWorksheetAction(IWorkflowEngine engine, IDocumentManager documentManager)
        {
            _engine = engine;
            _documentManager = documentManager;
        }

        public string Id => ActionIds.RemoveWorksheet.ToString();

        public string Category => "Office Documents";

        public string Subject => "Excel spreadsheet documents";

        public string Name => "Remove Worksheet";

        public string LicenseKey => "General";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            string saveErrorTo = parameters.GetParameterResolved("save_error_to");
            string saveSuccessTo = parameters.GetParameterResolved("save_success_to");
            bool reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));
            string filePath = parameters.GetParameterResolved("file_path");
            string worksheetName = parameters.GetParameterResolved("worksheet");

            if (!string.IsNullOrEmpty(saveSuccessTo))
            {
                _engine.SetVariable(saveSuccessTo, true);
            }

            // Checked before the package is fetched, so an empty name is reported without calling
            // the document manager.
            if(string.IsNullOrEmpty(worksheetName))
            {
                _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, _engine.Localization.AddWrapperWithDefault(
                    "i18n_office_error_worksheet_not_specified",
                    "You have to specify the parameter worksheet"
                ));

                return;
            }

            ExcelPackage package;

            try
            {
                package = _documentManager.GetPackageFromCache(filePath);
            }
            catch (Exception exception)
            {
                // The lookup's own exception message is reported, not a localized one.
                _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, exception.Message, exception);
                
                return;
            }

            // string.Equals here is ordinal and case-sensitive, so "Sheet1" does not match a sheet
            // named "sheet1".
            if (!package.Workbook.Worksheets.Any(sheet => sheet.Name.Equals(worksheetName)))
            {
                _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, _engine.Localization.AddWrapperWithDefault(
                    "i18n_office_error_worksheet_not_found",
                    "The document does not contain a worksheet with the name \"{0}\"",
                    worksheetName
                ));

                return;
            }

            package.Workbook.Worksheets.Delete(worksheetName);
        }
    }
}
