/*
 * Deletes every embedded attachment from one PDF, and replaces the original with a saved copy only
 * if at least one deletion succeeded and the save worked. Report findings, one per attachment
 * name, are written before anything is deleted. Attachments are then deleted by index from last to
 * first. The saved copy is moved over the original in the finally block.
 */
using Zalvavia.PDFiumCore;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Pdf;

public class RemoveAttachmentsAction : PdfiumAction, IWorkflowExtensionAction
{
    #region IWorkflowExtensionAction Members

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "pdf",
        "ignore_file_list",
        "show_ignored",
        "report_error",
        "show_in_report",
        "save_success_to",
        "save_error_to"
    };

    public RemoveAttachmentsAction(IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context,
        ILogger<RemoveAttachmentsAction> logger)
        : base(engine, backboneManager, context, logger)
    {
    }

    public virtual string Id => ActionIds.RemoveAttachments.ToString();
    public virtual string Category => "PDFIUM";
    public string Subject => "Misc";
    public string Name => "Remove attachments";
    public string LicenseKey => "PDF";

    public virtual void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        #region Get required parameters

        var pdfFilePath = parameters.GetParameterResolvedEx("pdf") ?? string.Empty;
        var dynamicIgnoreList = parameters.GetParameter("ignore_file_list", null);
        var showIgnored = _engine.BoolFromString(parameters.GetParameter("show_ignored", "false"));
        var reportError = _engine.BoolFromString(parameters.GetParameter("report_error", "false"));
        // The success variable is not reset before work; it is only ever set to "true", at the end
        // of a run that did not fail to save.
        var successVarName = parameters.GetParameterResolved("save_success_to").Trim();
        var errorVarName = parameters.GetParameterResolved("save_error_to").Trim();
        var addResultToReport = _engine.BoolFromString(parameters.GetParameter("show_in_report", "false"));

        #endregion

        if (_context.IgnoreThisDocument(action, parameters.GetImplementationIndex(), true, pdfFilePath, dynamicIgnoreList, showIgnored,
                _logger)) return;
        
        var removedSomething = false;
        
        PdfDocument document;
        try
        {
            document = _context.LoadPdfFile(_compatMode, pdfFilePath);
        } catch (Exception e)
        {
            _logger.LogError(e, e.Message);
            _engine.HandleError(action, successVarName, errorVarName, reportError, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), pdfFilePath);
            if (!string.IsNullOrEmpty(errorVarName))
                _engine.SetVariable(errorVarName, "Could not open document");
            return;
        }

        using var doc = document;
        // remove attachments
        if (addResultToReport)
            foreach (var attachment in doc.EnumerateAttachments())
            {
                // Findings are added for every attachment present before deletion starts, so the
                // report names them even if a later deletion or the save fails.
                _engine.Reporting.AddFinding(action, null, null,
                    "Attachments removed", false, false, false,
                    pdfFilePath, attachment.GetFileName());
            }
        
        try
        {
            // Deleting from the highest index keeps the indices not yet visited unchanged.
            // removedSomething becomes true once any deletion reports success. With no attachments
            // the loop does nothing and the file is left as it is.
            for (var i = doc.GetAttachmentCount()-1; i >= 0; i--)
            {
                if (doc.DeleteAttachment(i))
                    removedSomething = true;
            }

            // Saves to a sibling ".~pdf" file; a failed or throwing save clears removedSomething so
            // the original is kept, and a failed one is reported as an error.
            if (removedSomething)
            {
                removedSomething = false;
                removedSomething =
                    doc.Save(Path.ChangeExtension(pdfFilePath, ".~pdf"), PdfSaveFlags.FPDF_SAVE_FLAG_REMOVE_UNREFERENCED);
                if (!removedSomething)
                {
                    // A failed save is reported and the method returns before the success variable
                    // is set. removedSomething is already false, so the finally block leaves the
                    // original file in place.
                    _engine.HandleError(action, successVarName, errorVarName, reportError, "Could not save document", pdfFilePath, null);
                    return;
                }
            }

            // Also reached when nothing was removed, so a document without attachments still
            // counts as a success.
            if (!string.IsNullOrEmpty(successVarName))
                _engine.SetVariable(successVarName, "true");
            return;
        }
        finally
        {
            // Runs only after a successful save: the document is disposed, the original deleted if
            // present, and the ".~pdf" copy renamed to the original path.
            if (removedSomething)
            {
                doc.Dispose();
                if (File.Exists(pdfFilePath)) File.Delete(pdfFilePath);
                File.Move(Path.ChangeExtension(pdfFilePath, ".~pdf"), pdfFilePath);
            }
        }
    }

    #endregion
}
