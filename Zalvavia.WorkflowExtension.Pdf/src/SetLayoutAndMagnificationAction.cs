/*
 * Resets a PDF's opening settings in place when the workflow context's check reports something
 * about magnification or page layout. Execute reads the action parameters, sets the success
 * variable to false, skips ignored files and loads the document through the shared context. It
 * then edits the catalog: PageLayout is nulled, OpenAction is removed, and PageMode depends on
 * whether bookmarks exist. Changes are saved to a sibling ".~pdf" file, which replaces the
 * original only after a successful save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zalvavia.PDFiumCore;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using PdfDocument = Zalvavia.PDFiumCore.PdfDocument;

namespace Zalvavia.Workflow.Extension.Pdf;

public class SetLayoutAndMagnificationAction : PdfiumAction, IWorkflowExtensionAction
{
    /// <summary>
    /// Parameter names the engine offers for this action; each one is read in Execute.
    /// </summary>
    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        Pdf,
        IgnoreFileList,
        ShowIgnored,
        SaveSuccessTo,
        SaveErrorTo,
        ReportError
    };

    public SetLayoutAndMagnificationAction(IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context, ILogger<SetLayoutAndMagnificationAction> logger) : base(engine, backboneManager, context, logger)
    {
    }

    public virtual string Id => ActionIds.SetLayoutAndMagnification.ToString();
    public virtual string Category => "PDFIUM";
    public string Subject => "Misc";
    public string Name => "Set Layout and Magnification defaults";

    public string LicenseKey => "PDF";

    public virtual void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string pdfPath = parameters.GetParameterResolvedEx(Pdf) ?? string.Empty;
        string ignoreFileList = parameters.GetParameter(IgnoreFileList);
        bool showIgnored = _engine.BoolFromString(parameters.GetParameter(ShowIgnored));

        string successParameterName = parameters.GetParameter(SaveSuccessTo)?.Trim();
        string errorParameterName = parameters.GetParameterResolved(SaveErrorTo).Trim();
        bool reportError = _engine.BoolFromString(parameters.GetParameterResolved(ReportError));
        // Starts the success variable at false, so ignored files, load failures and save failures
        // leave it false.
        if (!string.IsNullOrEmpty(successParameterName))
        {
            _engine.SetVariable(successParameterName, BoolStr.False);
        }

        if (_context.IgnoreThisDocument(action, parameters.GetImplementationIndex(), true, pdfPath, ignoreFileList, showIgnored, _logger))
        {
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
            // A load failure is reported through the engine. When an error variable is named, it
            // also gets a fixed message, and the action stops.
            _engine.HandleError(action, successParameterName, errorParameterName, reportError, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), pdfPath); 
            if (!string.IsNullOrEmpty(errorParameterName))
            {
                _engine.SetVariable(errorParameterName, "Could not open document");
            }

            return;
        }

        using (outputDocument)
        {
            try
            {
                // Only a non-empty result from the check triggers edits; otherwise the document is
                // left untouched and the action still counts as a success.
                if (!string.IsNullOrEmpty(_context.CheckMagnificationAndPageLayout(outputDocument, false, true, _logger, CompatMode.Pdfium)))
                {
                    var root = outputDocument.GetCatalog();
                    // Each catalog call returns whether it altered anything, and changed
                    // accumulates those results, so a catalog that already conforms is not
                    // rewritten.
                    if (root.SetNullValue("PageLayout"))
                    {
                        changed = true;
                    }

                    if (root.DeleteValue("OpenAction"))
                    {
                        changed = true;
                    }

                    // PageMode becomes UseOutlines when the document has at least one bookmark,
                    // and is nulled otherwise.
                    if (outputDocument.EnumerateBookmarks().Any())
                    {
                        if (root.SetNameValue("PageMode", "UseOutlines"))
                        {
                            changed = true;
                        }
                    }
                    else
                    {
                        if (root.SetNullValue("PageMode"))
                        {
                            changed = true;
                        }
                    }

                    // Success is recorded before saving; a failed save then goes through
                    // HandleError.
                    if (!string.IsNullOrEmpty(successParameterName))
                    {
                        _engine.SetVariable(successParameterName, BoolStr.True);
                    }

                    if (changed)
                    {
                        // changed is cleared and replaced by the save result, so from here on it
                        // means the temporary file was written, which the finally block relies on.
                        changed = false;
                        changed = outputDocument.Save(Path.ChangeExtension(pdfPath, ".~pdf"), PdfSaveFlags.NoIncremental);
                        if (changed)
                        {
                            _engine.Reporting.AddFinding(action, null, null, "Opening settings", false, false, false, pdfPath, "Opening settings have been updated.");
                        }
                        else
                        {
                            _engine.HandleError(action, successParameterName, errorParameterName, reportError, string.Empty, "Could not save document");
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(successParameterName))
                {
                    _engine.SetVariable(successParameterName, BoolStr.True);
                }
            }
            finally
            {
                // When the save succeeded, the document is disposed before the original file is
                // deleted and the ".~pdf" file is moved into its place; e.g. "a.pdf" is replaced
                // by "a.~pdf".
                if (changed)
                {
                    outputDocument.Dispose();
                    if (File.Exists(pdfPath))
                    {
                        File.Delete(pdfPath);
                    }

                    File.Move(Path.ChangeExtension(pdfPath, ".~pdf"), pdfPath);
                }
            }
        }
    }
}
