/*
 * Deletes one named entry from a PDF's Info dictionary, and replaces the file with a saved copy
 * only when the entry was deleted and the save succeeded. The item name is checked before the file
 * is opened. A missing entry or a failed save is reported through HandleError, and the file swap
 * happens in the finally block.
 */
using Zalvavia.PDFiumCore;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Pdf;

public class RemoveInfoItemAction : PdfiumAction, IWorkflowExtensionAction
{
    #region IWorkflowExtensionAction Members

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "pdf",
        "ignore_file_list",
        "show_ignored",
        "item_name",
        "save_success_to",
        "save_error_to",
        "report_error"
    };

    public RemoveInfoItemAction(IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context,
        ILogger<RemoveInfoItemAction> logger)
        : base(engine, backboneManager, context, logger)
    {
    }

    public virtual string Id => ActionIds.RemoveInfoItem.ToString();
    public virtual string Category => "PDFIUM";
    public string Subject => "Misc";
    public string Name => "Remove Info dictionary item from PDF document";
    public string LicenseKey => "PDF";

    public virtual void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        #region Get required parameters

        var pdfFilePath = parameters.GetParameterResolvedEx("pdf") ?? string.Empty;
        var dynamicIgnoreList = parameters.GetParameter("ignore_file_list", null);
        var showIgnored = _engine.BoolFromString(parameters.GetParameter("show_ignored", "false"));
        var metadataItemName = parameters.GetParameterResolved("item_name").Trim();
        var successVarName = parameters.GetParameterResolved("save_success_to").Trim();
        var errorVarName = parameters.GetParameterResolved("save_error_to").Trim();
        var reportError = _engine.BoolFromString(parameters.GetParameter("report_error", "false"));

        // Success is "false" while the parameters are checked. It flips to "true" once an item
        // name is present, before the document is even opened, and later failures are passed to
        // HandleError with the same variable name.
        if (!string.IsNullOrEmpty(successVarName))
            _engine.SetVariable(successVarName, "false");

        #endregion

        if (_context.IgnoreThisDocument(action, parameters.GetImplementationIndex(), true, pdfFilePath, dynamicIgnoreList, showIgnored,
                _logger)) return;

        // An empty or whitespace-only name, since it was trimmed above, is rejected before any
        // file work.
        if (string.IsNullOrEmpty(metadataItemName))
        {
            _engine.HandleError(action, successVarName, errorVarName, reportError, string.Empty, "Missing metadata item name");
            return;
        }

        if (!string.IsNullOrEmpty(successVarName))
            _engine.SetVariable(successVarName, "true");

        var dataUpdated = false;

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
        try
        {
            // A document without an Info dictionary yields null here, which the ?? turns into
            // false, so it is reported the same way as a missing item.
            var itemDeleted = doc.GetInfo()?.DeleteValue(metadataItemName) ?? false;
            if (itemDeleted)
            {
                // Saves to the same path with the extension replaced by ".~pdf". If the save
                // fails, dataUpdated stays false and the original file is kept.
                dataUpdated = doc.Save(Path.ChangeExtension(pdfFilePath, ".~pdf"), PdfSaveFlags.FPDF_SAVE_FLAG_REMOVE_UNREFERENCED);
                if (!dataUpdated)
                    _engine.HandleError(action, successVarName, errorVarName, reportError, "Could not save document", pdfFilePath, null);
            }
            else
                _engine.HandleError(action, successVarName, errorVarName, reportError, "Item not found: " + metadataItemName, pdfFilePath, null);

            return;
        }
        finally
        {
            // Only a successful save leads here: the document is disposed, the original removed if
            // it still exists, and the saved copy renamed to its path.
            if (dataUpdated)
            {
                doc.Dispose();
                if (File.Exists(pdfFilePath)) File.Delete(pdfFilePath);
                File.Move(Path.ChangeExtension(pdfFilePath, ".~pdf"), pdfFilePath);
            }
        }
    }

    #endregion
}
