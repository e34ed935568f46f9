/*
 * Implements a workflow action that reports a PDF with more pages than a threshold (10 by default)
 * when it has no bookmarks, or when every bookmark it has is external. Execute reads its
 * parameters, lets the shared context skip ignored documents, loads the document through the
 * context, and then sends the page count and bookmark list through two exclusive branches.
 * Outcomes go to an optional result variable and to the engine's report, where report_text, when
 * given, replaces the default finding text; a document that passes writes neither.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalvavia.PDFiumCore;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine;

namespace Zalvavia.Workflow.Extension.Pdf;

/// <summary>
/// Dependencies go straight to the PdfiumAction base, whose _engine, _context, _logger and
/// _compatMode members Execute uses.
/// </summary>
public class CheckBookmarkExistenceAction(IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context, ILogger<CheckBookmarkExistenceAction> logger) : PdfiumAction(engine, backboneManager, context, logger), IWorkflowExtensionAction
{
    public IEnumerable<string> Parameters { get; } = new HashSet<string> { "pdf", "ignore_file_list", "page_threshold", "bookmarks_min_count", "show_ignored", "hide_findings", "save_result_to", "report_text" };

    public virtual string Id => ActionIds.CheckBookmarkExistence.ToString();

    public virtual string Category => "PDFIUM";

    public string Subject => "Bookmarks";

    public string Name => "Bookmarks existence";

    public string LicenseKey => "PDF";

    public virtual void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string pdf = parameters.GetParameterResolvedEx("pdf");
        string ignoreList = parameters.GetParameter("ignore_file_list");
        string pageThreshold = parameters.GetParameterResolved("page_threshold");
        int intPageThreshold;
        // An absent or non-numeric page_threshold falls back to 10: "25" gives 25, "abc" gives 10.
        intPageThreshold = int.TryParse(pageThreshold, out var parsedPageThreshold) ? parsedPageThreshold : 10;
        string bookmarksMinCount = parameters.GetParameterResolved("bookmarks_min_count");
        int intBookmarksMinCount;
        // On failure TryParse sets the count to 0.
        int.TryParse(bookmarksMinCount, out intBookmarksMinCount);
        bool isIgnoredShouldBeShown = _engine.BoolFromString(parameters.GetParameter("show_ignored", "false"));
        bool processMultiActions = _engine.BoolFromString(parameters.GetParameterResolved("process_multi_actions", false, "false"));
        string caseSensitive = parameters.GetParameterResolved("case_sensitive", false, string.Empty);
        bool hideFindings = _engine.BoolFromString(parameters.GetParameterResolved("hide_findings", false, "false"));
        string saveResultTo = parameters.GetParameterResolved("save_result_to", false, string.Empty).Trim();
        string reportText = parameters.GetParameterResolved("report_text", false, string.Empty).Trim();
        string saveResultOnSuccessTo = parameters.GetParameterResolved("save_success_to", false, string.Empty);
        string saveResultOnError = parameters.GetParameterResolved("save_error_to", false, string.Empty);

        if (_context.IgnoreThisDocument(action, parameters.GetImplementationIndex(), true, pdf, ignoreList, isIgnoredShouldBeShown, _logger))
        {
            return;
        }

        PdfDocument? doc;

        try
        {
            doc = _context.LoadPdfFile(_compatMode, pdf);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, ex.Message);
            // Load errors are always logged, but the report entry is added only when
            // Common.PdfFileNotFound returns false. save_error_to is set either way.
            if (!Common.PdfFileNotFound(ex, pdf))
            {
                _engine.HandleError(action, saveResultOnSuccessTo, saveResultOnError, !hideFindings, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), pdf, null);
            }
            if (!string.IsNullOrEmpty(saveResultOnError))
            {
                _engine.SetVariable(saveResultOnError, "Could not open document");
            }
            return;
        }
        using (doc)
        {
            // The list is built once because it is tested with Any up to three times below.
            LinkInfo[] bookmarks = _context.GetBookmarks(pdf, doc, processMultiActions, caseSensitive, false, false, _logger).ToArray();
            int count = doc.GetPageCount();

            // Pages must exceed the threshold: with the default threshold of 10, a 10-page file is
            // never reported, while an 11-page file without bookmarks is. A passing document
            // leaves save_result_to untouched.
            if (!bookmarks.Any() && count > intPageThreshold)
            {
                if (!string.IsNullOrEmpty(saveResultTo))
                {
                    // Writes the page count after a bar, e.g. "no bookmarks|42" for a 42-page
                    // file.
                    _engine.SetVariable(saveResultTo, "no bookmarks|" + count.ToString());
                }
                if (!hideFindings && string.IsNullOrEmpty(reportText))
                {
                    _engine.Reporting.AddFindingPdf(action, pdf, string.Empty, false, pdf, count.ToString());
                }
                // This test and the one above are exclusive, so at most one finding is added.
                // report_text replaces the page count as the last argument.
                if (!hideFindings && !string.IsNullOrEmpty(reportText))
                {
                    // show the text from report_text
                    _engine.Reporting.AddFindingPdf(action, pdf, string.Empty, false, pdf, reportText);
                    return;
                }
            }
            else if (bookmarks.Any() && count > intPageThreshold)
            {
                // we have bookmarks, but check if none are internal
                if (!bookmarks.Any(info => info.IsInternalLink))
                {
                    if (!string.IsNullOrEmpty(saveResultTo))
                    {
                        _engine.SetVariable(saveResultTo, "only external bookmarks");
                    }
                    if (!hideFindings && string.IsNullOrEmpty(reportText))
                    {
                        _engine.Reporting.AddFindingPdf(action, pdf, "Bookmarks exist, but all of them are external ones", true, pdf, count.ToString());
                    }
                    if (!hideFindings && !string.IsNullOrEmpty(reportText))
                    {
                        // show the text from report_text
                        _engine.Reporting.AddFindingPdf(action, pdf, string.Empty, false, pdf, reportText);
                    }
                }
            }
        }
    }
}
