/*
 * Lists the pages of a PDF that use a Reference XObject, meaning an XObject stream whose
 * dictionary has a Ref entry. Output variables are reset and ignored documents skipped, and then
 * the document is loaded through the context. A missing file only sets success to "false"; other
 * load failures go to HandleError. Each page's XObject resources are searched to the depth in
 * r_pdfium_max_resource_depth (default 300), and the search of a page stops at its first match.
 * Matches give a 1-based page list without spaces in save_result_to and a finding that does not
 * allow duplicates.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalvavia.PDFiumCore;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
namespace Zalvavia.Workflow.Extension.Pdf;
public class CheckForReferenceXObjectsAction :
    PdfiumAction,
    IWorkflowExtensionAction
{
    public virtual string Id => ActionIds.CheckForReferenceXObjects.ToString();

    public virtual string Category => "PDFIUM";

    public string Subject => "Misc";

    public string Name => "Check for Reference XObjects (aka Form XObjects)";

    public string LicenseKey => "PDF";

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
            {
                "pdf", "ignore_file_list", "show_ignored",
                "hide_findings", "save_result_to", "report_text",
                "save_success_to", "save_error_to"
            };

    public CheckForReferenceXObjectsAction(IWorkflowEngine engine,
        IBackboneManager backboneManager,
        IPdfWorkflowContext context,
        ILogger<CheckForReferenceXObjectsAction> logger)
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
        var saveSuccessTo =
            parameters.GetParameterResolved(
                "save_success_to", escape: false, string.Empty).Trim();
        var saveErrorTo = parameters.GetParameterResolved(
                "save_error_to", escape: false, string.Empty).Trim();
        var saveResultTo = parameters
            .GetParameterResolved("save_result_to", escape: false, string.Empty)
            .Trim();
        var reportText = parameters
            .GetParameterResolved("report_text", escape: false, string.Empty)
            .Trim();

        // Error and result are emptied and success set to "true" first, so an ignored document
        // leaves these values behind.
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

        // Declared outside the try so that only load errors are caught there and the using block
        // covers a loaded document.
        PdfDocument? doc;
        try
        {
            doc = _context.LoadPdfFile(_compatMode, pdfpath);
        }
        catch (Exception e)
        {
            _logger.LogError(e, e.Message);
            // A missing file is not reported, only success is set to false; other load failures are
            // reported as corrupted or invalid.
            if (!Common.PdfFileNotFound(e, pdfpath))
            {
                _engine.HandleError(action, saveSuccessTo, saveErrorTo,
                    !hideFindings,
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
            // Holds 0-based indices, at most one entry per page because of the break below.
            IList<int> invalidCodePages = new List<int>();
            int pageIdx = 0;
            // pageIdx counts page dictionaries in enumeration order, so it is the page's 0-based
            // position.
            foreach (var page in doc.EnumeratePageDictionaries())
            {
                // Non-stream resources have no stream dictionary, so they become null and are
                // filtered out.
                foreach (var xObject in page.EnumerateResources(
                        PdfResourceType.XObject,
                        _engine.GetVariable(
                        "r_pdfium_max_resource_depth",
                        300))
                        .Select(t => t.resource.AsStream()?.GetDictionary()!)
                        .Where(xObject => xObject != null)
                        .Cast<PdfDictionary>())
                {
                    // A Ref entry of any value type other than Unknown marks the page.
                    if (xObject.GetValueType("Ref") != PdfObjectType.Unknown)
                    {

                        invalidCodePages.Add(pageIdx);
                        break;
                    }
                }
                pageIdx++;
            }
            if (invalidCodePages.Any())
            {
                if (!string.IsNullOrEmpty(saveResultTo))
                {
                    // Uses ',' with no space, so indices 0 and 3 give "1,4".
                    _engine.SetVariable(saveResultTo,
                        string.Join(',', invalidCodePages.Select(p => p + 1)));

                    // report_text is resolved again after the page list is stored, so text that
                    // resolves variables sees the new value.
                    reportText = parameters
                        .GetParameterResolved("report_text", escape: false, string.Empty)
                        .Trim();
                }

                if (!hideFindings && string.IsNullOrEmpty(reportText))
                {
                    // Without report_text the finding carries the path and the page list, and
                    // allowDuplicates: false is passed to the engine.
                    _engine.Reporting.AddFinding(action, null, null,
                        "Reference XObjects found",
                        false, useRawText: false,
                        allowDuplicates: false,
                        pdfpath,
                        string.Join(',', invalidCodePages.Select(p => p + 1)));
                }

                // With report_text set, the finding carries only that text, without the path or
                // the page list.
                if (!hideFindings && !string.IsNullOrEmpty(reportText))
                {
                    _engine.Reporting.AddFinding(action, null,
                        null,
                        "Reference XObjects found",
                        false, useRawText: false,
                        allowDuplicates: false,
                        reportText);
                }
            }
        }
    }
}
