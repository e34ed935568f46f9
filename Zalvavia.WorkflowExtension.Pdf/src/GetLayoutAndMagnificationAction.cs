/*
 * Reads a PDF's initial display settings from its catalog and open action and stores them as
 * strings in workflow variables. The layout comes from the catalog or its viewer preferences, the
 * magnification from the open action's named or explicit destination, and the page mode from the
 * catalog. Any absent value is stored as the literal text "null". The success variable is set to
 * "false" first and switched to "true" only after all three values are stored.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using Zalvavia.PDFiumCore;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Extension.Pdf.Yapp;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Pdf
{
    public class GetLayoutAndMagnificationAction : PdfiumAction, IWorkflowExtensionAction
    {
        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            "pdf",
            "ignore_file_list",
            "save_layout_to",
            "save_magnification_to",
            "show_ignored",
            "save_navigationmode_to",
            "save_success_to"
        };

        public GetLayoutAndMagnificationAction(IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context, ILogger<GetLayoutAndMagnificationAction> logger)
            : base(engine, backboneManager, context, logger) { }

        public virtual string Id => ActionIds.GetLayoutAndMagnification.ToString();

        public virtual string Category => "PDFIUM";

        public string Subject => "Misc";

        public string Name => "Get Layout and Magnification details";

        public string LicenseKey => "PDF";

        public virtual void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            string pdf = parameters.GetParameterResolvedEx("pdf") ?? string.Empty;
            string ignoreFileListFile = parameters.GetParameter("ignore_file_list");
            bool showIgnored = _engine.BoolFromString(parameters.GetParameter("show_ignored", "false"));

            string saveLayoutToVar = parameters.GetParameterResolved("save_layout_to", false, string.Empty).Trim();
            string saveMagnificationToVar = parameters.GetParameterResolved("save_magnification_to", false, string.Empty).Trim();
            string saveNavModeToVar = parameters.GetParameterResolved("save_navigationmode_to", false, string.Empty).Trim();
            string? saveSuccessToVar = parameters.GetParameter("save_success_to", string.Empty)?.Trim();

            // The field 'save_success_to' is being masked as a true/false value, by checking if the action ran through without a hit we know the variable can be set to true
            if (!string.IsNullOrEmpty(saveSuccessToVar))
                _engine.SetVariable(saveSuccessToVar, "false");

            // An ignored document ends the action here, leaving the success variable at "false".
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
                // A missing file is only logged; any other load failure is also reported through
                // HandleError. Either way the success variable keeps "false" and nothing else is
                // written.
                if (!Common.PdfFileNotFound(ex, pdf))
                {
                    // ReSharper disable once LocalizableElement
                    _engine.HandleError(action, saveSuccessToVar, null, true,
                    _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", @"Document(s) could not be opened"),
                    pdf, null);
                }
                return;
            }
            // Disposes the document when Execute returns.
            using var document = pdfDoc;

            // The catalog may be null. Every lookup on it below uses ?., so a missing catalog
            // leads to the "null" text for layout and page mode.
            PdfDictionary? catalog = pdfDoc.GetCatalog();

            // The catalog's own PageLayout wins, and ViewerPreferences is consulted only when that
            // is empty or missing.
            string pageLayout = catalog?.GetNameValue("PageLayout");
            if (string.IsNullOrEmpty(pageLayout))
                pageLayout = catalog?.GetDictionaryValue("ViewerPreferences")?.GetNameValue("PageLayout");
            if (string.IsNullOrEmpty(pageLayout))
                pageLayout = "null";

            //initial view's location and zoom factor
            string magnification = string.Empty;
            PdfAction openAction = pdfDoc.GetOpenAction();
            if (openAction != null)
            {
                //a) go-to action, with the invoked action being "GoTo", we can call
                // PdfAction.GetDest() to get the destination page and coordinates.
                //b) named go-to action, with the named sction invoked being "GoTo",
                // we can call PdfAction.GetDestName() to get the name of the destination,
                // and then look up the destination page and coordinates in the Catalog dictionary

                var destName = openAction.GetDestName();
                // A named destination is stored as its name, without resolving it to a page or
                // zoom.
                if (!string.IsNullOrEmpty(destName))
                {
                    magnification = destName;
                }
                else
                {
                    PdfDest?dest = openAction.GetDest(pdfDoc);
                    if (dest != null)
                    {
                        int pageIndex = dest.GetPageIndex();
                        // An explicit destination becomes "Page:n/Zoom:z" with a one-based page;
                        // index 0 with zoom 1.5 gives "Page:1/Zoom:1.5". A destination without a
                        // zoom gives Zoom:0. A negative index leaves the text empty, and it
                        // becomes "null" below.
                        if (pageIndex >= 0)
                        {
                            float zoom = dest.HasLocationZoom(out float? zoomValue) && zoomValue.HasValue
                                ? zoomValue.Value : 0f;
                            magnification = $"Page:{pageIndex + 1}/Zoom:{zoom.ToString(Common.UsEnglishCulture)}";
                        }
                    }
                }
            }
            if (string.IsNullOrEmpty(magnification))
                magnification = "null";

            string pageMode = catalog?.GetNameValue("PageMode");
            // Whitespace-only modes are replaced as well, so all three values are non-empty from
            // here on.
            if (string.IsNullOrWhiteSpace(pageMode))
                pageMode = "null";

            if (!string.IsNullOrEmpty(saveLayoutToVar))
                _engine.SetVariable(saveLayoutToVar, pageLayout);

            if (!string.IsNullOrEmpty(saveMagnificationToVar))
                _engine.SetVariable(saveMagnificationToVar, magnification);

            if (!string.IsNullOrEmpty(saveNavModeToVar))
                _engine.SetVariable(saveNavModeToVar, pageMode);

            // Each value was replaced with "null" when empty, so these checks always pass. Success
            // therefore turns "true" whenever a success variable is named and the document loaded.
            if (!string.IsNullOrEmpty(saveSuccessToVar) &&
                !string.IsNullOrEmpty(pageLayout) &&
                !string.IsNullOrEmpty(magnification) &&
                !string.IsNullOrEmpty(pageMode))
                _engine.SetVariable(saveSuccessToVar, "true");
        }

    }
}
