using System;
using System.Collections.Generic;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.OfficeDocuments
{
    /// <summary>
    /// Closes an Excel spreadsheet document, releasing its underlying resources.
    /// </summary>
    public class CloseExcelDocumentAction : IWorkflowExtensionAction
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
                "file_path"
            };

        /// <summary>
        /// Initializes a new instance of <see cref="CloseExcelDocumentAction" />.
        /// </summary>
        /// <param name="engine">An instance of <see cref="IWorkflowEngine" />.</param>
        /// <param name="documentManager">An instance of <see cref="IDocumentManager" />.</param>
        public CloseExcelDocumentAction(IWorkflowEngine engine, IDocumentManager documentManager)
        {
            _engine = engine;
            _documentManager = documentManager;
        }

        /// <summary>
        /// Gets the unique ID of this action.
        /// </summary>
        public string Id => ActionIds.CloseExcelDocument.ToString();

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
        public string Name => "Close Document";

        /// <summary>
        /// Gets the license key of this action.
        /// </summary>
        public string LicenseKey => "General";

        /// <summary>
        /// Executes this instance of <see cref="CloseExcelDocumentAction"/>.
        /// </summary>
        /// <param name="action">An instance of <see cref="IWorkflowAction"/>.</param>
        /// <param name="parameters">An instance of <see cref="IActionParameters"/>.</param>
        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            string errorCode = parameters.GetParameterResolved("save_error_to");
            string successCode = parameters.GetParameterResolved("save_success_to");
            bool reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", defaultValue: "false"));
            string filePath = parameters.GetParameterResolved("file_path");

            // Success is set first; a false return or an exception from Remove resets it through
            // HandleError.
            if (!string.IsNullOrEmpty(successCode))
                _engine.SetVariable(successCode, true);

            try {
                // Remove returning false is reported the same way as a thrown exception, with the
                // same localized message; only the exception case also passes the exception
                // itself.
                if (!_documentManager.Remove(filePath)) {
                    _engine.HandleError(
                            action: action,
                            saveSuccessTo: successCode,
                            saveErrorTo: errorCode,
                            reportError: reportError,
                            subject: string.Empty,
                            wrappedErrorText: _engine.Localization.AddWrapperWithDefault("i18n_office_error_unable_to_close_document", "Unable to close the document \"{0}\"", filePath)
                        );
                }
            } catch (Exception e) {
                // The user-facing message stays generic, while the underlying exception is
                // attached for diagnostics.
                _engine.HandleError(
                        action: action,
                        saveSuccessTo: successCode,
                        saveErrorTo: errorCode,
                        reportError: reportError,
                        subject: string.Empty,
                        wrappedErrorText: _engine.Localization.AddWrapperWithDefault("i18n_office_error_unable_to_close_document", "Unable to close the document \"{0}\"", filePath),
                        exc: e
                    );
            }
        }
    }
}
