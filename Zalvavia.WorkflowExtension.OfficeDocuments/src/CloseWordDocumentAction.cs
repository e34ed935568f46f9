using System;
using System.Collections.Generic;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.OfficeDocuments
{
    /// <summary>
    /// Closes a Word document, releasing its underlying resources.
    /// </summary>
    public class CloseWordDocumentAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly IWordManager _wordManager;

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
        /// Initializes a new instance of <see cref="CloseWordDocumentAction" />.
        /// </summary>
        /// <param name="engine">An instance of <see cref="IWorkflowEngine" />.</param>
        /// <param name="wordManager">An instance of <see cref="IWordManager" />.</param>
        public CloseWordDocumentAction(IWorkflowEngine engine, IWordManager wordManager)
        {
            _engine = engine;
            _wordManager = wordManager;
        }

        /// <summary>
        /// Gets the unique ID of this action.
        /// </summary>
        public string Id => ActionIds.CloseWordDocument.ToString();

        /// <summary>
        /// Gets the category of this action.
        /// </summary>
        public string Category => "Office Documents";

        /// <summary>
        /// Gets the subject of this action.
        /// </summary>
        public string Subject => "Word documents";

        /// <summary>
        /// Gets the name of this action.
        /// </summary>
        public string Name => "Close Document";

        /// <summary>
        /// Gets the license key of this action.
        /// </summary>
        public string LicenseKey => "General";

        /// <summary>
        /// Executes this instance of <see cref="CloseWordDocumentAction"/>.
        /// </summary>
        /// <param name="action">An instance of <see cref="IWorkflowAction"/>.</param>
        /// <param name="parameters">An instance of <see cref="IActionParameters"/>.</param>
        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            string errorCode = parameters.GetParameterResolved("save_error_to");
            string successCode = parameters.GetParameterResolved("save_success_to");
            bool reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", defaultValue: "false"));
            string filePath = parameters.GetParameterResolved("file_path");

            // Success is preset and is only reset when HandleError runs for a failed close.
            if (!string.IsNullOrEmpty(successCode))
                _engine.SetVariable(successCode, true);

            try {
                // A false return from CloseDocument, for example when the path is not open, is
                // treated as a failure just like an exception.
                if (!_wordManager.CloseDocument(filePath)) {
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
                // Both failure paths share one localized message key with the Excel close action,
                // so the wording stays consistent across document types.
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
