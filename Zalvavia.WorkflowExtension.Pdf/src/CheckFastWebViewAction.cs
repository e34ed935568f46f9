/*
 * Checks whether a PDF is linearized and reports a finding when it is not. Execute reads its
 * parameters, empties the result variable, and lets the context skip ignored documents. It then
 * opens the file as a read-only stream and hands it to PdfDocument.Load through a PdfDataAvail
 * provider whose callbacks serve byte ranges on demand. A false hasLength from Load is treated as
 * "not linearized" and drives the finding and the result variable. Load failures are logged and
 * passed to the engine's error handling unless the file is simply missing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Zalvavia.PDFiumCore;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
namespace Zalvavia.Workflow.Extension.Pdf;
public class CheckFastWebViewAction :
    PdfiumAction,
    IWorkflowExtensionAction
{
    public virtual string Id => ActionIds.CheckFastWebView.ToString();

    public virtual string Category => "PDFIUM";

    public string Subject => "Misc";

    public string Name => "Fast web view";

    public string LicenseKey => "PDF";

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
            {
                "pdf", "ignore_file_list", "show_ignored",
                "hide_findings", "save_result_to", "report_text",
            };

    public CheckFastWebViewAction(
        IWorkflowEngine engine, IBackboneManager backboneManager,
        IPdfWorkflowContext context,
        ILogger<CheckFastWebViewAction> logger)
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
        var saveResultTo = parameters
            .GetParameterResolved("save_result_to", escape: false, string.Empty)
            .Trim();
        var reportText = parameters
            .GetParameterResolved("report_text", escape: false, string.Empty)
            .Trim();
        var saveSuccessTo = parameters
            .GetParameterResolved("save_success_to", escape: false, string.Empty)
            .Trim();
        var saveErrorTo = parameters
            .GetParameterResolved("save_error_to", escape: false, string.Empty)
            .Trim();

        // The result variable is only written when a finding is made, so emptying it first makes
        // an empty value mean "no finding, skipped or failed" rather than a stale earlier value.
        if (!string.IsNullOrEmpty(saveResultTo))
            _engine.SetVariable(saveResultTo, string.Empty);

        // An ignored document returns here before the file is opened, leaving the result variable
        // empty.
        if (_context.IgnoreThisDocument(
            action, parameters.GetImplementationIndex(), true, pdfpath, ignoreFileList,
            showIgnored, _logger))
            return;

        try
        {
            // FileShare.Read lets other readers open the same file while this stream is held.
            using var pdfFile = File.Open(pdfpath, FileMode.Open, FileAccess.Read,
                FileShare.Read);

            // The first callback returns the requested block, with an empty array signalling "not
            // available". The second reports whether the range fits in the stream: offset 100 with
            // size 50 on a 120-byte file gives 150 > 120, so false.
            using var fileProvider = new PdfDataAvail<Stream>(
                                _pdfium, (uint)pdfFile.Length,
                                pdfFile,
                                (stream, offset, size) =>
                                {
                                    if (stream.Seek(offset, SeekOrigin.Begin) != offset)
                                        return Array.Empty<byte>(); //data not available

                                    var data = new byte[size];
                                    // A short read, such as 1000 bytes returned for a 4096-byte
                                    // request at the end of the file, yields an empty array
                                    // instead of a partly filled buffer.
                                    if (stream.Read(data, 0, (int)size) != (int)size)
                                        return Array.Empty<byte>();  //not enough data read

                                    return data;
                                },
                                (stream, offset, size) => offset + size <= stream.Length,
                                null);

            // The using declarations dispose in reverse order, so the document is released before
            // the provider and the file stream it reads from.
            using var pdfDocument = PdfDocument.Load(fileProvider,
                out var hasLength, null);

            if (!hasLength)
            {
                // The two branches exclude each other: without report_text the finding text is the
                // path, otherwise it is the custom text.
                if (!hideFindings && string.IsNullOrEmpty(reportText))
                {
                    _engine.Reporting.AddFindingPdf(action, pdfpath, null, false, pdfpath);
                }

                if (!hideFindings && !string.IsNullOrEmpty(reportText))
                {
                    _engine.Reporting.AddFindingPdf(action, pdfpath, null, false, reportText);
                }

                if (!string.IsNullOrEmpty(saveResultTo))
                    _engine.SetVariable(saveResultTo, "not linearized");
            }
        }
        catch (Exception e)
        {
            // A missing file is only logged; other failures go to HandleError with the localized
            // "corrupted or invalid" text, and findings are requested only when they are not
            // hidden.
            _logger.LogError(e, e.Message);
            if (!Common.PdfFileNotFound(e, pdfpath))
            {
                _engine.HandleError(action, saveSuccessTo, saveErrorTo,
                    !hideFindings,
                    _engine.Localization.AddWrapperWithDefault(
                        "i18n_txt_rpt_pdf_corrupted_or_invalid",
                        "Document(s) could not be opened"),
                    pdfpath, null);
            }

            return;
        }
    }
}
