/*
 * Stores the Metadata entry of a PDF's document catalog, read as a string, in a workflow variable.
 * Execute resolves the parameters, lets the context skip ignored documents, loads the document and
 * disposes it after the read. It has no success or error variables: load failures go to
 * HandleError with empty variable names and reporting off, and read failures are only logged.
 */
using Zalvavia.PDFiumCore;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace Zalvavia.Workflow.Extension.Pdf
{
    public class GetPDFMetaDataAction : PdfiumAction, IWorkflowExtensionAction
    {
        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            PdfiumActionParameters.PDF,
            PdfiumActionParameters.IGNORE_FILE_LIST,
            PdfiumActionParameters.SHOW_IGNORED,
            PdfiumActionParameters.SAVE_VALUE_TO,
        };

        public virtual string Id => ActionIds.GetPDFMetaData.ToString();

        public virtual string Category => "PDFIUM";

        public string Subject => "Misc";

        public string Name => "Retrieve Metadata XMP from PDF document";

        public string LicenseKey => "PDF";

        public GetPDFMetaDataAction(IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context, ILogger<GetPDFMetaDataAction> logger) :
            base(engine, backboneManager, context, logger)
        {
        }

        public virtual void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            // A missing PDF parameter becomes an empty string before the ignore check and the
            // load.
            var pdfFile = parameters.GetParameterResolvedEx(PdfiumActionParameters.PDF, false) ?? string.Empty;
            var ignoreFileList = parameters.GetParameter(PdfiumActionParameters.IGNORE_FILE_LIST);
            var showIgnored = _engine.BoolFromString(parameters.GetParameter(PdfiumActionParameters.SHOW_IGNORED, "false"));
            var saveValueTo = parameters.GetParameterResolved(PdfiumActionParameters.SAVE_VALUE_TO, false, string.Empty).Trim();

            if (_context.IgnoreThisDocument(action, parameters.GetImplementationIndex(), true, pdfFile, ignoreFileList, showIgnored, _logger))
            {
                return;
            }

            PdfDocument document;
            try
            {
                document = _context.LoadPdfFile(_compatMode, pdfFile, null, null);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
                if (!Common.PdfFileNotFound(ex, pdfFile))
                    _engine.HandleError(action, string.Empty, string.Empty, false, _engine.Localization.AddWrapperWithDefault(WorkflowConstants.I18N_TXT_RPT_PDF_CORRUPTED_OR_INVALID, "Document(s) could not be opened"), pdfFile);
                return;
            }

            using (document)
            {
                try
                {
                    // A missing catalog or Metadata entry gives null and nothing is written. The
                    // variable is not reset beforehand, so it keeps whatever value it held.
                    var metadata = document.GetCatalog()?.GetStringValue("Metadata");
                    if (!string.IsNullOrEmpty(metadata) && !string.IsNullOrEmpty(saveValueTo))
                        _engine.SetVariable(saveValueTo, metadata);
                }
                catch (Exception ex)
                {
                    // Any exception while reading is logged with the file name and not rethrown,
                    // so the action ends normally.
                    _logger.LogError(ex, "Error in MetaData detection: {0}", pdfFile);
                }
            }
        }
    }
}
