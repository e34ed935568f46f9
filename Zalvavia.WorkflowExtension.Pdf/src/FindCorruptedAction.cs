/*
 * Checks one PDF for signs of corruption and reports the outcome through the workflow engine.
 * Execute reads its parameters, clears the result variable and lets the context skip ignored
 * files. It then loads the document and builds one corrupt flag from several tests:
 * cross-reference table and header validity, a zero page count, a per-page check, and optionally
 * unresolved XObject resources on each page. A corrupt document yields a finding and a "corrupted"
 * result value, with a 1-based page number when one is known. A sound document adds its page count
 * to the shared r_pdf_total_pages variable.
 */
using Microsoft.Extensions.Logging;
using Zalvavia.PDFiumCore;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.Pdf;

public class FindCorruptedAction : PdfiumAction, IWorkflowExtensionAction
{
    public IEnumerable<string> Parameters { get; } = new HashSet<string> { "pdf", "ignore_file_list", "show_ignored", "hide_findings", "save_result_to", "report_text" };

    public FindCorruptedAction(Engine.ExtensionContracts.v1.IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context, ILogger<FindCorruptedAction> logger)
        : base(engine, backboneManager, context, logger)
    {
    }

    public virtual string Id => ActionIds.FindCorrupted.ToString();
    public virtual string Category => "PDFIUM";
    public string Subject => "Misc";
    public string Name => "Corrupted";
    public string LicenseKey => "PDF";

    public virtual void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var file = parameters.GetParameterResolvedEx("pdf") ?? string.Empty;
        var ignoreFileList = parameters.GetParameter("ignore_file_list");
        var showIgnored = _engine.BoolFromString(parameters.GetParameter("show_ignored", "false"));
        var skipPageCheck = _engine.BoolFromString(parameters.GetParameter("skip_page_check", "false"));
        var hideFindings = _engine.BoolFromString(parameters.GetParameterResolved("hide_findings", defaultValue: "false"));
        var saveResultTo = parameters.GetParameterResolved("save_result_to").Trim();
        var reportText = parameters.GetParameterResolved("report_text").Trim();
        // A pipe-separated list of texts that is handed to the page check; an empty resolved value
        // falls back to the same default, so a blank parameter still yields the two default
        // entries.
        var xfaCorruption = parameters.GetParameterResolved("xfa_corruption", defaultValue: "Please wait...|viewer may not be able to display this type of document");
        if (string.IsNullOrEmpty(xfaCorruption))
        {
            xfaCorruption = "Please wait...|viewer may not be able to display this type of document";
        }

        // Cleared before the ignore check, so a skipped document or a password load error leaves
        // the variable empty instead of holding an earlier value.
        if (!string.IsNullOrEmpty(saveResultTo))
        {
            _engine.SetVariable(saveResultTo, string.Empty);
        }

        if (_context.IgnoreThisDocumentEx(action, parameters.GetImplementationIndex(), false, file, ignoreFileList, false, showIgnored, _logger))
        {
            return;
        }

        // Example: "a | b||" becomes ["a", "b"]; pieces that are empty or only whitespace are
        // dropped after trimming.
        var xfaCorruptionParameters = xfaCorruption.Split('|', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);
        var corrupt = false;
        // -1 means no specific page is known; the report and the result value add a page number
        // only when this is 0 or more.
        var page = -1;
        var pageCount = -1;

        try
        {
            using var pdfDocument = _context.LoadPdfFile(_compatMode, file);

            // Either an invalid cross-reference table or a failed header check marks the file
            // corrupt; later tests can only add to this flag, never clear it.
            corrupt = !Common.HasValidCrossReferenceTableEx(_engine, _logger, pdfDocument) || !PdfiumLib.CheckPdfHeader(file);

            pageCount = pdfDocument.GetPageCount();
            // Encrypted documents get only the structural checks above; their pages are not
            // inspected, and a zero page count is not treated as corruption for them.
            if (!pdfDocument.IsEncrypted())
            {
                corrupt |= pageCount == 0;

                if (!skipPageCheck)
                {
                    // The page check reports the offending page through page; skip_page_check
                    // disables it entirely.
                    corrupt |= !Common.CheckCorruptedPages(pdfDocument, xfaCorruptionParameters, out page);
                }

                if (!corrupt)
                {
                    // The per-page resource scan runs only when the earlier checks passed and the
                    // engine variable enables it; the first page with an unresolved XObject
                    // resource sets page and ends the loop, and each page is disposed as the loop
                    // leaves it.
                    if (_engine.GetVariable<bool>("r_pdf_content_stream_analysis", false))
                    {
                        for (var i = 0; i < pageCount; i++)
                        {
                            using (var pdfPage = pdfDocument.LoadPage(i))
                            {
                                if (pdfPage.GetUnresolvedResourceCount("XObject") > 0)
                                {
                                    page = i;
                                    corrupt = true;
                                    break;
                                }
                            }
                        }
                    }
                }
            }
        }
        catch (Exception ex)
        {
            if (ex is PdfLoadException { Error: PdfLoadError.Password })
            {
                // At this point we would not know if a password is needed / not correct / exhausted
                // Must be handled in other actions (or set independently)
                return;
            }

            // Any other load or analysis failure counts as corruption; page keeps whatever value
            // it had when the exception occurred.
            corrupt = true;
        }

        if (corrupt)
        {
            // With no report_text the finding names the file, plus a page text when a page is
            // known; page index 2 is shown as page 3.
            if (!hideFindings && string.IsNullOrEmpty(reportText))
            {
                if (page >= 0)
                {
                    _engine.Reporting.AddFindingPdf(action, file: file, subjectDetailsText: string.Empty, overrideActivitySubject: false, file + _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_corrupted_or_invalid_page", (page + 1).ToString()));
                }
                else
                {
                    _engine.Reporting.AddFindingPdf(action, file: file, subjectDetailsText: string.Empty, overrideActivitySubject: false, file);
                }
            }

            if (!hideFindings && !string.IsNullOrEmpty(reportText))
            {
                _engine.Reporting.AddFindingPdf(action, file: file, subjectDetailsText: string.Empty, overrideActivitySubject: false, reportText);
            }

            if (!string.IsNullOrEmpty(saveResultTo))
            {
                // Example: a failure on page index 4 stores "corrupted:5"; without a known page it
                // stores just "corrupted".
                _engine.SetVariable(saveResultTo, "corrupted" + (page >= 0 ? ":" + (page + 1) : string.Empty));
            }
        }
        else
        {
            if (pageCount > 0)
            {
                // Only documents judged sound add to the running total, with 0 as the starting
                // value when the variable is new.
                _engine.ReplaceVariable<long>("r_pdf_total_pages", oldCount => oldCount + pageCount, 0);
            }
        }
    }
}
