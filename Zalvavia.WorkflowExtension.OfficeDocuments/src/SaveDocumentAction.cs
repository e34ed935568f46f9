/*
 * Writes an Excel package held by the document manager back to disk, optionally under a new path.
 * When save_as is given, the package's target file is switched and the manager's entry moves from
 * the old key to the new one before saving, so later actions must use the new path to reach it.
 * Any exception on the way, including a failed lookup, goes to HandleError with a localized
 * message that names the original file path.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using System.Collections.Generic;
using System;
using System.IO;

namespace Zalvavia.Workflow.Extension.OfficeDocuments
{
    public class SaveDocumentAction : IWorkflowExtensionAction
    {
        readonly IWorkflowEngine _engine;
        private readonly IDocumentManager _documentManager;

        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            "save_error_to",
            "save_success_to",
            "report_error",
            "file_path",
            "save_as"
        };

        public SaveDocumentAction(IWorkflowEngine engine, IDocumentManager documentManager)
        {
            _engine = engine;
            _documentManager = documentManager;
        }

        public string Id => ActionIds.SaveDocument.ToString();

        public string Category => "Office Documents";

        public string Subject => "Excel spreadsheet documents";

        public string Name => "Save Document";

        public string LicenseKey => "General";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            var saveErrorTo = parameters.GetParameterResolved("save_error_to");
            var saveSuccessTo = parameters.GetParameterResolved("save_success_to");
            var reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));
            var filePath = parameters.GetParameterResolved("file_path");
            // An empty save_as leaves the package's File as it is, so Save writes to that existing
            // file.
            var saveAs = parameters.GetParameterResolved("save_as");

            if (!string.IsNullOrEmpty(saveSuccessTo))
            {
                _engine.SetVariable(saveSuccessTo, true);
            }

            try
            {
                // The lookup is inside the try, so an unknown path ends in the same "Unable to
                // save" error as a failed write.
                var package = _documentManager.GetPackageFromCache(filePath);

                if (!string.IsNullOrEmpty(saveAs))
                {
                    package.File = new FileInfo(saveAs);
                    // The package stays open: it is dropped from the old path without disposing
                    // it, then held under the new one.
                    _documentManager.Remove(filePath, false);
                    _documentManager.Add(saveAs, package);
                }

                package.Save();
            }
            catch (Exception exception)
            {
                _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, _engine.Localization.AddWrapperWithDefault(
                    "i18n_office_error_unable_to_save_document",
                    "Unable to save the document \"{0}\"",
                    filePath
                ), exception);
            }
        }
    }
}
