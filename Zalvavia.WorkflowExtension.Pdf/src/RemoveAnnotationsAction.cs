/*
 * Removes annotations of chosen subtypes from the selected pages of one PDF, and replaces the file
 * only when something was removed and the changed copy was saved. Execute builds a set of
 * subtypes, walks the selected pages, and removes matching annotations from last to first. It can
 * add a report finding per page with the number removed. The changed document is saved beside the
 * original, then disposed and moved over it in the finally block, where the thread culture is also
 * restored.
 */
using Zalvavia.PDFiumCore;
using static Zalvavia.PDFiumCore.PdfiumLib.Native;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Pdf;

public class RemoveAnnotationsAction : PdfiumAction, IWorkflowExtensionAction
{
    #region IWorkflowExtensionAction Members

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "pdf",
        "ignore_file_list",
        "pages",
        "show_ignored",
        "save_success_to",
        "report_error",
        "save_error_to",
        "annotation_types",
        "show_in_report"
    };

    public RemoveAnnotationsAction(IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context,
        ILogger<RemoveAnnotationsAction> logger)
        : base(engine, backboneManager, context, logger)
    {
    }

    public virtual string Id => ActionIds.RemoveAnnotations.ToString();
    public virtual string Category => "PDFIUM";
    public string Subject => "Pages";
    public string Name => "Remove Annotations";
    public string LicenseKey => "PDF";

    public virtual void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        #region Get required parameters

        var pdfFilePath = parameters.GetParameterResolvedEx("pdf") ?? string.Empty;
        var dynamicIgnoreList = parameters.GetParameter("ignore_file_list", null);
        var showIgnored = _engine.BoolFromString(parameters.GetParameter("show_ignored", "false"));

        var pagesSelector = parameters.GetParameterResolved("pages").Trim();
        var saveSuccessTo = parameters.GetParameter("save_success_to", string.Empty)?.Trim();
        var reportError = _engine.BoolFromString(parameters.GetParameter("report_error", "false"));
        var errorVarName = parameters.GetParameter("save_error_to", string.Empty);
        var removedSomething = false;
        var annotationsSelector = parameters.GetParameterResolved("annotation_types");
        var addResultToReport = _engine.BoolFromString(parameters.GetParameter("show_in_report", "false"));

        // Success starts as "false" and becomes "true" only after every selected page has been
        // processed; an ignored or unopenable document leaves it "false".
        if (!string.IsNullOrEmpty(saveSuccessTo))
            _engine.SetVariable(saveSuccessTo, "false");

        #endregion

        if (_context.IgnoreThisDocument(action, parameters.GetImplementationIndex(), true, pdfFilePath,
                dynamicIgnoreList, showIgnored, _logger)) return;

        PdfDocument document;
        try
        {
            document = _context.LoadPdfFile(_compatMode, pdfFilePath);
        } catch (Exception e)
        {
            _logger.LogError(e, e.Message);
            _engine.HandleError(action, saveSuccessTo, errorVarName, reportError, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), pdfFilePath);
            if (!string.IsNullOrEmpty(errorVarName))
                _engine.SetVariable(errorVarName, "Could not open document");
            return;
        }

        using var doc = document;
        var currentCulture = Thread.CurrentThread.CurrentCulture;
        
        Thread.CurrentThread.CurrentCulture = Common.UsEnglishCulture;
        // With "*" every subtype value is used; otherwise a comma-separated list of names is
        // parsed with its entries trimmed. Names that fail to parse map to Unknown and are
        // dropped, and Unknown itself is also dropped from "*". A list whose names all fail to
        // parse gives an empty set, and then nothing is removed.
        try
        {
            // Make annotation type set
            var annotationSubtypes = (annotationsSelector.Equals("*") ?
                Enum.GetValues<PdfAnnotationSubtype>() :
                annotationsSelector.Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries)
                    .Select(st => st.TryParse(out PdfAnnotationSubtype subtype) ? subtype : PdfAnnotationSubtype.Unknown))
                .Where(subtype => subtype != PdfAnnotationSubtype.Unknown).ToHashSet();

            var pageCount = doc.GetPageCount();
            // When the selector cannot be parsed, every page is processed.
            var selection = PageSelection.TryParse(pagesSelector, pageCount, out var pageList) ?
                pageList : new PageSelection(true, pageCount);

            foreach (var i in Enumerable.Range(0, pageCount)
                         .Where(i => selection.IsPageSelected(i)))
            {
                using var page = doc.LoadPage(i);
                if (page is null)
                    continue;

                var removedFromPage = 0;
                // The annotations are listed up front so each one's subtype can be read by its
                // position on the page.
                var annotations = page.EnumerateAnnotations().ToList();

                // iterate backwards so removal will be possible
                for (var ai = annotations.Count - 1; ai >= 0; ai--)
                {
                    // Each annotation handle is disposed at the end of its iteration, whether or
                    // not it was removed.
                    using var pdfAnnot = annotations[ai];
                    // RemoveAnnotation takes the page position ai. A subtype outside the set, or a
                    // removal that reports failure, is skipped and not counted.
                    if (!annotationSubtypes.Contains(pdfAnnot.GetSubtype()) ||
                        !page.RemoveAnnotation(ai))
                        continue;
                                        
                    annotations.RemoveAt(ai);
                    removedFromPage++;
                    removedSomething = true;
                }

                // Pages where nothing was removed get no finding; each finding carries the
                // one-based page number and the count removed.
                if (!addResultToReport || removedFromPage <= 0)
                    continue;
                
                _engine.Reporting.AddFinding(action, null, null,
                    "Annotations removed", false, false, false,
                    pdfFilePath,
                    (i + 1).ToString(),
                    removedFromPage.ToString());
            }

            // Set before saving, so it is already "true" when a later save failure is passed to
            // HandleError.
            if (!string.IsNullOrEmpty(saveSuccessTo))
                _engine.SetVariable(saveSuccessTo, "true");

            // The document is saved to a sibling ".~pdf" file first; removedSomething turns false
            // if saving fails or throws, so the original is left untouched, and a failed save is
            // reported as an error.
            if (removedSomething)
            {
                removedSomething = false;
                removedSomething =
                    doc.Save(Path.ChangeExtension(pdfFilePath, ".~pdf"), PdfSaveFlags.FPDF_SAVE_FLAG_REMOVE_UNREFERENCED);
                if (!removedSomething)
                    _engine.HandleError(action, saveSuccessTo, errorVarName, reportError, "Could not save document", pdfFilePath, null);
            }

            return;
        }
        finally
        {
            if (removedSomething)
            {
                // The document is disposed before the original file is deleted and the ".~pdf"
                // copy is renamed to the original path.
                doc.Dispose();
                if (File.Exists(pdfFilePath)) File.Delete(pdfFilePath);
                File.Move(Path.ChangeExtension(pdfFilePath, ".~pdf"), pdfFilePath);
            }

            Thread.CurrentThread.CurrentCulture = currentCulture;
        }
    }

    #endregion
}
