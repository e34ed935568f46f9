/*
 * Writes one named Info dictionary entry into a PDF and saves the document back in place. Execute
 * reads and trims the parameters, sets the success variable to false, skips ignored files, rejects
 * an empty item name, and loads the document through the shared context. The value is set under a
 * fixed culture and saved to a sibling ".~pdf" file. That file replaces the original only when the
 * save returned true.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using Zalvavia.PDFiumCore;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using PdfDocument = Zalvavia.PDFiumCore.PdfDocument;

namespace Zalvavia.Workflow.Extension.Pdf;

public class SetPDFInfoItemAction : PdfiumAction, IWorkflowExtensionAction
{
    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        Pdf,
        IgnoreFileList,
        ShowIgnored,
        ItemName,
        ItemValue,
        SaveSuccessTo,
        SaveErrorTo,
        ReportError
    };

    public SetPDFInfoItemAction(IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context, ILogger<SetPDFInfoItemAction> logger) : base(engine, backboneManager, context, logger)
    {
    }

    public virtual string Id => ActionIds.SetPDFInfoItem.ToString();
    public virtual string Category => "PDFIUM";
    public string Subject => "Misc";
    public string Name => "Add or modify Info dictionary item in PDF document";

    public string LicenseKey => "PDF";

    public virtual void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string pdfPath = parameters.GetParameterResolvedEx(Pdf) ?? string.Empty;
        string ignoreFileList = parameters.GetParameter(IgnoreFileList);
        bool showIgnored = _engine.BoolFromString(parameters.GetParameter(ShowIgnored));

        // Item name and value are resolved and trimmed; an empty value is still passed to
        // SetMetaText.
        string itemName = parameters.GetParameterResolved(ItemName).Trim();
        string itemValue = parameters.GetParameterResolved(ItemValue).Trim();
        string successParameterName = parameters.GetParameterResolved(SaveSuccessTo).Trim();
        string errorParameterName = parameters.GetParameterResolved(SaveErrorTo).Trim();
        bool reportError = _engine.BoolFromString(parameters.GetParameter(ReportError));
        if (!string.IsNullOrEmpty(successParameterName))
        {
            _engine.SetVariable(successParameterName, BoolStr.False);
        }

        if (_context.IgnoreThisDocument(action, parameters.GetImplementationIndex(), true, pdfPath, ignoreFileList, showIgnored, _logger))
        {
            return;
        }

        // The name check comes after the ignore check, so ignored files are skipped without an
        // error even when no name is given.
        if (string.IsNullOrEmpty(itemName))
        {
            _engine.HandleError(action, successParameterName, errorParameterName, reportError, string.Empty, "Missing metadata item name");
            return;
        }

        bool changed = false;
        PdfDocument outputDocument;
        try
        {
            outputDocument = _context.LoadPdfFile(_compatMode, pdfPath);
        }
        catch (Exception exception)
        {
            _logger.LogError(exception, exception.Message);
            _engine.HandleError(action, successParameterName, errorParameterName, reportError, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), pdfPath);
            if (!string.IsNullOrEmpty(errorParameterName))
            {
                _engine.SetVariable(errorParameterName, "Could not open document");
            }

            return;
        }

        using (outputDocument)
        {
            // The thread culture is switched to Common.UsEnglishCulture for the write and save,
            // and the finally block restores the saved culture whether or not an exception occurs.
            var previous = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = Common.UsEnglishCulture;
            try
            {
                // Success is set before the write; a failed save later reports through
                // HandleError.
                if (!string.IsNullOrEmpty(successParameterName))
                {
                    _engine.SetVariable(successParameterName, BoolStr.True);
                }

                outputDocument.SetMetaText(itemName, itemValue);

                // changed is still false here, so it simply takes the result of saving to the
                // ".~pdf" file.
                changed = changed || outputDocument.Save(Path.ChangeExtension(pdfPath, ".~pdf"), PdfSaveFlags.NoIncremental);
                if (!changed)
                {
                    _engine.HandleError(action, successParameterName, errorParameterName, reportError, string.Empty, "Could not save document");
                }
            }
            finally
            {
                // Only after a successful save is the document disposed, the original deleted and
                // the temporary file renamed over it, e.g. "report.~pdf" becomes "report.pdf".
                if (changed)
                {
                    outputDocument.Dispose();
                    if (File.Exists(pdfPath))
                    {
                        File.Delete(pdfPath);
                    }

                    File.Move(Path.ChangeExtension(pdfPath, ".~pdf"), pdfPath);
                }

                Thread.CurrentThread.CurrentCulture = previous;
            }
        }
    }
}
