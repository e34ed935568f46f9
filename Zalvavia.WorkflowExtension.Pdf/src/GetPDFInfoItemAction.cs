/*
 * Copies one entry of a PDF's Info dictionary into a workflow variable. Execute resolves the
 * parameters, falling back from ITEM_NAME to METADATA_ITEM_NAME. It then resets the success and
 * value variables, lets the context skip ignored documents, and requires an item name before
 * loading. After loading, success is set to true and the entry is read as a string. The eight
 * standard names are accepted even when absent; any other name must exist as an Info key, or
 * HandleError is called.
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
    public class GetPDFInfoItemAction : PdfiumAction, IWorkflowExtensionAction
    {
        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            PdfiumActionParameters.PDF,
            PdfiumActionParameters.IGNORE_FILE_LIST,
            PdfiumActionParameters.SHOW_IGNORED,
            PdfiumActionParameters.SAVE_VALUE_TO,
            PdfiumActionParameters.METADATA_ITEM_NAME,
            PdfiumActionParameters.SAVE_SUCCESS_TO,
            PdfiumActionParameters.SAVE_ERROR_TO,
            PdfiumActionParameters.REPORT_ERROR,
        };

        public virtual string Id => ActionIds.GetPDFInfoItem.ToString();

        public virtual string Category => "PDFIUM";

        public string Subject => "Misc";

        public string Name => "Retrieve Info dictionary item from PDF document";

        public string LicenseKey => "PDF";

        public GetPDFInfoItemAction(IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context, ILogger<GetPDFInfoItemAction> logger) :
            base(engine, backboneManager, context, logger)
        {
        }

        public virtual void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            var pdfFile = parameters.GetParameterResolvedEx(PdfiumActionParameters.PDF, false) ?? string.Empty;
            var ignoreFileList = parameters.GetParameter(PdfiumActionParameters.IGNORE_FILE_LIST);
            var showIgnored = _engine.BoolFromString(parameters.GetParameter(PdfiumActionParameters.SHOW_IGNORED, "false"));
            var saveValueTo = parameters.GetParameterResolved(PdfiumActionParameters.SAVE_VALUE_TO, false, string.Empty).Trim();
            var itemName = parameters.GetParameterResolved(PdfiumActionParameters.ITEM_NAME, false, string.Empty).Trim();
            var saveSuccessTo = parameters.GetParameterResolved(PdfiumActionParameters.SAVE_SUCCESS_TO, false, string.Empty).Trim();
            var saveErrorTo = parameters.GetParameterResolved(PdfiumActionParameters.SAVE_ERROR_TO, false, string.Empty).Trim();
            var reportError = _engine.BoolFromString(parameters.GetParameter(PdfiumActionParameters.REPORT_ERROR, "false"));

            // Fall back to the older metadata item name parameter.
            if (string.IsNullOrEmpty(itemName))
                itemName = parameters.GetParameterResolved(PdfiumActionParameters.METADATA_ITEM_NAME, false, string.Empty).Trim();

            // Outputs are reset first, so every early return below leaves success false and the
            // value empty.
            if (!string.IsNullOrEmpty(saveSuccessTo))
                _engine.SetVariable(saveSuccessTo, "false");
            if (!string.IsNullOrEmpty(saveValueTo))
                _engine.SetVariable(saveValueTo, string.Empty);

            if (_context.IgnoreThisDocument(action, parameters.GetImplementationIndex(), true, pdfFile, ignoreFileList, showIgnored, _logger))
            {
                return;
            }

            if (string.IsNullOrEmpty(itemName))
            {
                // A missing name returns before the file is opened; the reportError flag from
                // REPORT_ERROR is passed on to HandleError.
                _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, "Missing metadata item name");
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
                // A file-not-found failure is only logged; other load failures go through
                // HandleError with the localized corrupt-file text.
                if (!Common.PdfFileNotFound(ex, pdfFile))
                    _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, _engine.Localization.AddWrapperWithDefault(WorkflowConstants.I18N_TXT_RPT_PDF_CORRUPTED_OR_INVALID, "Document(s) could not be opened"), pdfFile);
                return;
            }

            using (document)
            {
                var info = document.GetInfo();
                // Success becomes true as soon as the document is open, before the item is looked
                // up.
                if (!string.IsNullOrEmpty(saveSuccessTo))
                    _engine.SetVariable(saveSuccessTo, "true");

                // As text: Info strings are often UTF-16 or PDFDocEncoding, which the raw bytes are not.
                // The accepted name ModifyDate reads the Info key ModDate.
                string value = info?.GetStringValue(itemName == "ModifyDate" ? "ModDate" : itemName) ?? string.Empty;
                // The switch only validates, since the value was read above. For example, Title
                // missing from Info passes with an empty value, while a custom name like
                // Department passes only when Info holds that key.
                switch (itemName)
                {
                    case "Author":
                    case "CreationDate":
                    case "Creator":
                    case "Subject":
                    case "Keywords":
                    case "Producer":
                    case "ModifyDate":
                    case "Title":
                        // All ok, values are collected above
                        break;
                    default:
                        // A null Info dictionary fails every non-standard name.
                        if (info == null || !info.HasKey(itemName))
                            _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, "Unknown metadata item name");
                        break;
                }
                // An empty value is not written, so the variable keeps the empty string set at the
                // start.
                if (!string.IsNullOrEmpty(saveValueTo) && !string.IsNullOrEmpty(value))
                    _engine.SetVariable(saveValueTo, value);
            }
        }
    }
}
