/*
 * Decides whether a PDF is corrupted by loading it and running a chain of checks. The
 * cross-reference table and header are checked first. Unencrypted documents then go through a
 * zero-page test, a per-page check, an optional scan for unresolved XObject resources, and a
 * trailer check. Any exception while loading or checking counts as corruption. A corrupted result
 * becomes a finding and a "corrupted" or "corrupted:N" value with a 1-based page. A clean document
 * with pages adds its page count to the shared r_pdf_total_pages variable.
 */
using System;
using System.Collections.Generic;
using Zalvavia.PDFiumCore;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
namespace Zalvavia.Workflow.Extension.Pdf;
public class CheckForCorruptedPDFAction :
    PdfiumAction,
    IWorkflowExtensionAction
{
    public virtual string Id => ActionIds.CheckForCorruptedPDF.ToString();

    public virtual string Category => "PDFIUM";

    public string Subject => "Initialization";

    public string Name => "PDF loading without loop";

    public string LicenseKey => "PDF";

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
            {
                "pdf", "ignore_file_list", "show_ignored",
                "hide_findings", "save_result_to", "report_text",
            };

    public CheckForCorruptedPDFAction(
        IWorkflowEngine engine, IBackboneManager backboneManager,
        IPdfWorkflowContext context,
        ILogger<CheckForCorruptedPDFAction> logger)
        : base(engine, backboneManager, context, logger)
    {
    }

    public virtual void Execute(
        IWorkflowAction action, IActionParameters parameters)
    {
        var pdfpath = parameters.GetParameterResolvedEx("pdf", isRegexScope: false, string.Empty);

        string ignoreFileList = parameters.GetParameter("ignore_file_list", string.Empty);
        var showIgnored = _engine.BoolFromString(parameters.GetParameter(
                    "show_ignored", "false"));
        var skipPageCheck = _engine.BoolFromString(parameters.GetParameter(
            "skip_page_check", "false"));
        var hideFindings = _engine.BoolFromString(parameters
            .GetParameterResolved(
            "hide_findings", escape: false, defaultValue: "false"));
        var saveResultTo = parameters
            .GetParameterResolved("save_result_to", escape: false, string.Empty)
            .Trim();
        var saveSuccessTo = parameters
            .GetParameterResolved("save_success_to", escape: false, string.Empty)
            .Trim();
        var reportText = parameters
            .GetParameterResolved("report_text", escape: false, string.Empty)
            .Trim();
        // A '|'-separated list of texts handed to the page check as errors to ignore; the default
        // holds two entries.
        var xfaCorruption = parameters.GetParameterResolved("xfa_corruption",
            escape: false,
            defaultValue: "Please wait...|viewer may not be able to display this type of document");
        var saveTrailerErrorTo = parameters
            .GetParameterResolved("save_trailer_error_to", escape: false, string.Empty)
            .Trim();

        // The default is reapplied when the parameter resolves to an empty string, so an empty
        // value cannot switch the ignore list off.
        if (string.IsNullOrEmpty(xfaCorruption))
            xfaCorruption = "Please wait...|viewer may not be able to display this type of document";

        // Outputs start as result empty, success "true" and trailer error empty; ignored and
        // non-.pdf files return with these values unchanged.
        if (!string.IsNullOrEmpty(saveResultTo))
            _engine.SetVariable(saveResultTo, string.Empty);

        if (!string.IsNullOrEmpty(saveSuccessTo))
            _engine.SetVariable(saveSuccessTo, "true");

        if (!string.IsNullOrEmpty(saveTrailerErrorTo))
            _engine.SetVariable(saveTrailerErrorTo, string.Empty);

        if (_context.IgnoreThisDocumentEx(action, parameters.GetImplementationIndex(), false, pdfpath, ignoreFileList, false, showIgnored: showIgnored, logger: _logger))
            return;

        // The comparison ignores case, so "Scan.PDF" is checked, while "scan.pdf.bak" returns
        // without any finding.
        if (!pdfpath.EndsWith(".pdf", StringComparison.InvariantCultureIgnoreCase))
        {
            return;
        }

        // "Please wait...|viewer may not..." splits into two trimmed entries, and empty segments
        // such as the middle of "a||b" are dropped.
        string[] ignoreErrors = xfaCorruption.Split('|',
            StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        bool isPdfCorrupted = false;
        // Holds a 0-based page index once a check pinpoints a page.
        int corruptionPageNr = -1; //-1 : nothing found
        // Stays -1 when loading throws, so the page total at the end is not touched.
        int pageCount = -1;

        try
        {
            using PdfDocument doc = _context.LoadPdfFile(_compatMode, pdfpath);
            // The document counts as corrupted unless both the cross-reference table and the
            // header pass.
            isPdfCorrupted = !(Common.HasValidCrossReferenceTableEx(_engine, _logger, doc) &&
                               PdfiumLib.CheckPdfHeader(pdfpath));

            pageCount = doc.GetPageCount();
            // Encrypted documents get only the cross-reference and header checks, though their
            // page count is still read.
            if (!doc.IsEncrypted())
            {
                isPdfCorrupted = isPdfCorrupted || pageCount == 0;

                // The right side of |= is always evaluated, so this check runs and may set
                // corruptionPageNr even when an earlier check already failed.
                if (!skipPageCheck)
                    isPdfCorrupted |= !Common.CheckCorruptedPages(doc, ignoreErrors, out corruptionPageNr) || corruptionPageNr >= 0;

                // The XObject scan runs only for documents that are still clean and only when
                // r_pdf_content_stream_analysis is true, which defaults to false.
                if (!isPdfCorrupted && _engine.GetVariable("r_pdf_content_stream_analysis", false))
                {
                    for (int pageIndex = 0; pageIndex < pageCount; pageIndex++)
                    {
                        using var page = doc.LoadPage(pageIndex);
                        // Records the first page, as a 0-based index, that has unresolved XObject
                        // resources and stops the scan there.
                        if (page.GetUnresolvedResourceCount("XObject") > 0)
                        {
                            corruptionPageNr = pageIndex;
                            isPdfCorrupted = true;
                            break;
                        }
                    }
                }

                if (!isPdfCorrupted)
                {
                    // When the trailer check fails, a missing startxref takes precedence over a
                    // missing %%EOF in the saved message.
                    isPdfCorrupted = !PdfiumLib.CheckPdfTrailer(pdfpath, out var maybeMissingStartXRef, out var maybeMissingEofMarker);
                    if (isPdfCorrupted)
                    {
                        _logger.LogError("Unexpected characters after the trailer (pdfium): {0}", pdfpath);
                        if (!string.IsNullOrEmpty(saveTrailerErrorTo))
                            _engine.SetVariable(saveTrailerErrorTo, maybeMissingStartXRef ? "Missing startxref" : "Missing %%EOF");
                    }
                }
            }

        }
        catch (Exception)
        {
            // corruptionPageNr keeps whatever value it had before the exception.
            isPdfCorrupted = true;
        }

        if (isPdfCorrupted)
        {
            if (!hideFindings && string.IsNullOrEmpty(reportText))
            {
                // The page is shown 1-based, so index 2 appears as page 3 in the localized text.
                if (corruptionPageNr >= 0)
                {
                    _engine.Reporting.AddFindingPdf(action, pdfpath, null, false, pdfpath +
                        _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_corrupted_or_invalid_page", (corruptionPageNr + 1).ToString()));
                }
                else
                {
                    _engine.Reporting.AddFindingPdf(action, pdfpath, null, false, pdfpath);
                }
            }

            if (!hideFindings && !string.IsNullOrEmpty(reportText))
            {
                _engine.Reporting.AddFindingPdf(action, pdfpath, null, false, reportText);
            }

            if (!string.IsNullOrEmpty(saveResultTo))
                _engine.SetVariable(saveResultTo, "corrupted" + (corruptionPageNr >= 0 ? ":" + (corruptionPageNr + 1).ToString() : string.Empty));
        }
        else if (pageCount > 0)
        {
            // Adds this document's pages to the running total, so 10 becomes 15 after a clean
            // five-page file; encrypted documents that pass are counted too.
            _engine.ReplaceVariable("r_pdf_total_pages", (long oldCount) => oldCount + pageCount, 0L);
        }
    }
}
