/*
 * Opens a PDF, counts its pages and stores the count in a workflow variable. The success variable
 * is set to "false" before anything else and switched to "true" only after the document has loaded
 * and been counted. An ignored or unreadable document therefore leaves it at "false".
 */
using System;
using System.Collections.Generic;
using System.Collections.Immutable;
using Zalvavia.PDFiumCore;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Extension.Pdf.Yapp;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Pdf
{
    public class GetPageCountAction : PdfiumAction, IWorkflowExtensionAction
    {
        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            "pdf",
            "ignore_file_list",
            "save_result_to",
            "show_ignored",
            "save_success_to"
        };

        public GetPageCountAction(IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context, ILogger<GetPageCountAction> logger)
            : base(engine, backboneManager, context, logger)
        {}

        public virtual string Id => ActionIds.GetPageCount.ToString();

        public virtual string Category => "PDFIUM";

        public string Subject => "Pages";

        public string Name => "Get Page Count";

        public string LicenseKey => "PDF";

        public virtual void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            string pdf = parameters.GetParameterResolvedEx("pdf") ?? string.Empty;
            string ignoreFileListFile = parameters.GetParameter("ignore_file_list");
            bool showIgnored = _engine.BoolFromString(parameters.GetParameter("show_ignored", "false"));
            string saveResultsToVar = parameters.GetParameterResolved("save_result_to", false, string.Empty).Trim();

            string ? saveSuccessToVar = parameters.GetParameter("save_success_to", string.Empty)?.Trim();
            // The field 'save_success_to' is being masked as a true/false value, by checking if the action ran through without a hit we know the variable can be set to true
            if (!string.IsNullOrEmpty(saveSuccessToVar))
                _engine.SetVariable(saveSuccessToVar, "false");

            // An ignored document returns here before loading, so no count is stored.
            if (_context.IgnoreThisDocument(action, parameters.GetImplementationIndex(), true, pdf, ignoreFileListFile, showIgnored, this._logger, true))
                return;
            PdfDocument pdfDoc;
            try
            {
                pdfDoc = _context.LoadPdfFile(_compatMode, pdf);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
                // A missing file is only logged; other load failures also go to HandleError. That
                // call passes an empty error-variable name and false where the other actions pass
                // true.
                if (!Common.PdfFileNotFound(ex, pdf))
                {
                    _engine.HandleError(action, saveSuccessToVar, string.Empty, false,
                    this._engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", @"Document(s) could not be opened"),
                    pdf, null);
                }
                return;
            }

            // Disposes the document once the count has been read.
            using var document = pdfDoc;

            int numPages = pdfDoc.GetPageCount();

            // The count is stored as plain digits, e.g. "12" for a twelve-page file. Nothing is
            // stored when save_result_to is empty.
            if (!string.IsNullOrEmpty(saveResultsToVar))
                _engine.SetVariable(saveResultsToVar, numPages.ToString());

            // Success turns "true" whether or not a result variable was named.
            if (!string.IsNullOrEmpty(saveSuccessToVar))
                    _engine.SetVariable(saveSuccessToVar, "true");
        }
    }
}
