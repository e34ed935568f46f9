/*
 * Lists the pages of a PDF that hold an image XObject whose Filter name equals the
 * compression_name parameter. Output variables are reset and ignored documents skipped before the
 * document is loaded through the context. Load failures go to HandleError unless the file is
 * missing, in which case success becomes "false". Pages are walked in enumeration order with a
 * 0-based counter, XObject resources are searched to the depth in r_pdfium_max_resource_depth
 * (default 300), and the search of a page stops at its first match. Matches yield a 1-based,
 * comma-separated page list in save_result_to and a finding.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalvavia.PDFiumCore;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
namespace Zalvavia.Workflow.Extension.Pdf;
public class CheckForImageCompressionAction :
    PdfiumAction,
    IWorkflowExtensionAction
{
    public virtual string Id => ActionIds.CheckForImageCompression.ToString();

    public virtual string Category => "PDFIUM";

    public string Subject => "Misc";

    public string Name => "Check for image compression";

    public string LicenseKey => "PDF";

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
            {
                "pdf", "ignore_file_list", "show_ignored",
                "hide_findings", "save_result_to", "report_text", "compression_name",
                "full_search", "save_success_to", "save_error_to"
            };

    public CheckForImageCompressionAction(IWorkflowEngine engine,
        IBackboneManager backboneManager,
        IPdfWorkflowContext context,
        ILogger<CheckForImageCompressionAction> logger)
        : base(engine, backboneManager, context, logger)
    {
    }

    public virtual void Execute(
        IWorkflowAction action, IActionParameters parameters)
    {
        var pdfpath = parameters.GetParameterResolvedEx("pdf");

        var ignoreFileList = parameters.GetParameter("ignore_file_list");
        var showIgnored = _engine.BoolFromString(parameters.GetParameter(
                    "show_ignored", "false"));
        var hideFindings = _engine.BoolFromString(parameters
            .GetParameterResolved(
            "hide_findings", escape: false, defaultValue: "false"));
        _engine.BoolFromString(parameters.GetParameterResolved(
            "full_search", escape: false, "true"));
        var saveResultTo = parameters
            .GetParameterResolved("save_result_to", escape: false, string.Empty)
            .Trim();
        var saveSuccessTo = parameters
            .GetParameterResolved("save_success_to", escape: false, string.Empty)
            .Trim();
        var saveErrorTo = parameters
            .GetParameterResolved("save_error_to", escape: false, string.Empty)
            .Trim();
        var reportText = parameters
            .GetParameterResolved("report_text", escape: false, string.Empty)
            .Trim();
        var compressionName = parameters
            .GetParameterResolved("compression_name", escape: false, string.Empty)
            .Trim();

        // Error and result are emptied and success set to "true" before anything can return, so an
        // ignored document leaves them in that state.
        if (!string.IsNullOrEmpty(saveErrorTo))
            _engine.SetVariable(saveErrorTo, string.Empty);

        if (!string.IsNullOrEmpty(saveResultTo))
            _engine.SetVariable(saveResultTo, string.Empty);

        if (!string.IsNullOrEmpty(saveSuccessTo))
            _engine.SetVariable(saveSuccessTo, "true");

        if (_context.IgnoreThisDocument(action,
            parameters.GetImplementationIndex(), true, pdfpath, ignoreFileList,
            showIgnored, _logger))
            return;

        // Declared outside the try so that load failures are handled apart from failures while
        // checking, and the using block below only wraps a loaded document.
        PdfDocument? doc;
        try
        {
            doc = _context.LoadPdfFile(_compatMode, pdfpath);
        }
        catch (Exception e)
        {
            _logger.LogError(e, e.Message);
            // A missing file is not reported and only sets success to "false"; every other load
            // failure is reported as corrupted or invalid.
            if (!Common.PdfFileNotFound(e, pdfpath))
            {
                _engine.HandleError(action, saveSuccessTo, saveErrorTo, true,
                    _engine.Localization.AddWrapperWithDefault(
                        "i18n_txt_rpt_pdf_corrupted_or_invalid",
                        "Document(s) could not be opened"),
                    pdfpath);
            }
            else if (!string.IsNullOrEmpty(saveSuccessTo))
                _engine.SetVariable(saveSuccessTo, "false");

            return;
        }

        using (doc)
        {
            try
            {
                // Holds 0-based page indices, each page at most once because of the break below.
                IList<int> invalidCodePages = new List<int>();
                int pageIdx = 0;

                // pageIdx advances once per page dictionary, keeping it aligned with the
                // enumeration order.
                foreach (var page in doc.EnumeratePageDictionaries())
                {
                    // Only resources that are streams give a dictionary; the others become null
                    // and are filtered out before the cast.
                    foreach (var xObject in page.EnumerateResources(
                        PdfResourceType.XObject,
                        _engine.GetVariable(
                        "r_pdfium_max_resource_depth",
                        300))
                        .Select(t => t.resource?.AsStream()?.GetDictionary()!)
                        .Where(xObject => xObject != null)
                        .Cast<PdfDictionary>())
                    {
                        // Both names must match exactly, so a page is listed only for a Subtype of
                        // "Image" whose Filter equals compression_name.
                        if (string.Equals("Image", xObject.GetNameValue("Subtype")) &&
                            string.Equals(compressionName, xObject.GetNameValue("Filter")))
                        {
                            invalidCodePages.Add(pageIdx);
                            break;
                        }
                    }
                    pageIdx++;
                }
                if (invalidCodePages.Count > 0)
                {
                    if (!string.IsNullOrEmpty(saveResultTo))
                    {
                        // Pages with indices 0 and 3 give "1, 4".
                        _engine.SetVariable(saveResultTo,
                            string.Join(", ", invalidCodePages.Select(i => i + 1)));

                        // report_text is resolved again after the page list is stored, so text
                        // that resolves variables sees the new value.
                        reportText = parameters
                            .GetParameterResolved("report_text", escape: false, string.Empty)
                            .Trim();
                    }

                    // Without report_text the finding carries the page list; otherwise it carries
                    // the custom text.
                    if (!hideFindings && string.IsNullOrEmpty(reportText))
                    {
                        _engine.Reporting.AddFindingPdf(action, pdfpath,
                            "Images with invalid compression found (page list)",
                            false, string.Join(", ", invalidCodePages.Select(i => i + 1)));
                    }
                    else if (!hideFindings && !string.IsNullOrEmpty(reportText))
                    {
                        _engine.Reporting.AddFindingPdf(action, pdfpath,
                            $"{pdfpath}: Images with invalid compression found",
                            false, reportText);
                    }
                }
            }
            catch (Exception e)
            {
                // A failure while walking pages or resources is passed to HandleError, with
                // findings requested only when they are not hidden.
                _engine.HandleError(action, saveSuccessTo, saveErrorTo,
                    !hideFindings, string.Empty,
                    $"Error checking for compression. ", e);
            }
        }
    }
}
