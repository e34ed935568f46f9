using System;
using System.Collections.Generic;
using System.Linq;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.OfficeDocuments
{
    /// <summary>
    /// Adds a worksheet to an Excel spreadsheet document.
    /// </summary>
    public class AddWorksheetAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly IDocumentManager _documentManager;

        /// <summary>
        /// Gets a list of all parameters supported by this extension action.
        /// </summary>
        public IEnumerable<string> Parameters { get; } = new HashSet<string> {
                "save_error_to",
                "save_success_to",
                "report_error",
                "file_path",
                "worksheet"
            };

        /// <summary>
        /// Initializes a new instance of <see cref="AddWorksheetAction" />.
        /// </summary>
        /// <param name="engine">An instance of <see cref="IWorkflowEngine" />.</param>
        /// <param name="documentManager">An instance of <see cref="IDocumentManager" />.</param>
        public AddWorksheetAction(IWorkflowEngine engine, IDocumentManager documentManager)
        {
            _engine = engine;
            _documentManager = documentManager;
        }

        /// <summary>
        /// Gets the unique ID of this action.
        /// </summary>
        public string Id => ActionIds.AddWorksheet.ToString();

        /// <summary>
        /// Gets the category of this action.
        /// </summary>
        public string Category => "Office Documents";

        /// <summary>
        /// Gets the subject of this action.
        /// </summary>
        public string Subject => "Excel spreadsheet documents";

        /// <summary>
        /// Gets the name of this action.
        /// </summary>
        public string Name => "Add Worksheet";

        /// <summary>
        /// Gets the license key of this action.
        /// </summary>
        public string LicenseKey => "General";

        /// <summary>
        /// Executes this instance of <see cref="AddWorksheetAction"/>.
        /// </summary>
        /// <param name="action">An instance of <see cref="IWorkflowAction"/>.</param>
        /// <param name="parameters">An instance of <see cref="IActionParameters"/>.</param>
        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            string errorCode = parameters.GetParameterResolved("save_error_to");
            string successCode = parameters.GetParameterResolved("save_success_to");
            bool reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", defaultValue: "false"));
            string filePath = parameters.GetParameterResolved("file_path");
            string worksheetName = parameters.GetParameterResolved("worksheet");

            if (!string.IsNullOrEmpty(successCode))
                _engine.SetVariable(successCode, true);

            // An empty worksheet name is rejected before the package lookup, so no document is
            // touched.
            if (string.IsNullOrEmpty(worksheetName)) {
                _engine.HandleError(
                        action: action,
                        saveSuccessTo: successCode,
                        saveErrorTo: errorCode,
                        reportError: reportError,
                        subject: string.Empty,
                        wrappedErrorText: _engine.Localization.AddWrapperWithDefault("i18n_office_error_worksheet_not_specified", "You have to specify the parameter worksheet")
                    );
                return;
            }

            OfficeOpenXml.ExcelPackage package;
            // The workbook must already be open in the document manager's cache; this action does
            // not open files itself.
            try {
                package = _documentManager.GetPackageFromCache(filePath);
            } catch (Exception e) {
                _engine.HandleError(
                        action: action,
                        saveSuccessTo: successCode,
                        saveErrorTo: errorCode,
                        reportError: reportError,
                        subject: string.Empty,
                        wrappedErrorText: e.Message,
                        exc: e
                    );
                return;
            }

            // Name comparison is ordinal and case-sensitive, so a sheet that differs only in case
            // passes this check; EPPlus may still reject it, and that exception is not caught
            // here.
            if (package.Workbook.Worksheets.Any(sheet => sheet.Name.Equals(worksheetName))) {
                _engine.HandleError(
                        action: action,
                        saveSuccessTo: successCode,
                        saveErrorTo: errorCode,
                        reportError: reportError,
                        subject: string.Empty,
                        wrappedErrorText: _engine.Localization.AddWrapperWithDefault("i18n_office_error_worksheet_duplicate", "The document \"{0}\" already contains a worksheet named \"{1}\"", filePath, worksheetName)
                    );
                return;
            }

            package.Workbook.Worksheets.Add(worksheetName);
        }
    }
}
