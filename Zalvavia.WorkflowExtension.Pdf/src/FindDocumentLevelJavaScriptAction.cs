/*
 * Reports JavaScript at document scope in a PDF: scripts in the document-level catalog and, unless
 * excluded, scripts attached to the document's additional actions for each trigger type. Execute
 * first primes the output variables (error and result cleared, success set to "true"), lets the
 * context skip ignored files, then opens the document and turns load failures into error handling.
 * Each discovery can add a finding, using either the file name or a fixed report_text. The
 * collected marker and details text are written to save_result_to and save_details_to at the end.
 */
using Microsoft.Extensions.Logging;
using Zalvavia.PDFiumCore;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using System.Linq;

namespace Zalvavia.Workflow.Extension.Pdf;

public class FindDocumentLevelJavaScriptAction : PdfiumAction, IWorkflowExtensionAction
{
    public IEnumerable<string> Parameters { get; } = new HashSet<string> { "pdf", "ignore_file_list", "show_ignored", "hide_findings", "save_result_to", "report_text", "exclude_document_action_scripts", "save_details_to", "save_success_to", "save_error_to" };

    public FindDocumentLevelJavaScriptAction(Engine.ExtensionContracts.v1.IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context, ILogger<FindDocumentLevelJavaScriptAction> logger)
        : base(engine, backboneManager, context, logger)
    {
    }

    public virtual string Id => ActionIds.FindDocumentLevelJavaScript.ToString();
    public virtual string Category => "PDFIUM";
    public string Subject => "Misc";
    public string Name => "Check for document level Javascript";
    public string LicenseKey => "PDF";

    public virtual void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var file = parameters.GetParameterResolvedEx("pdf") ?? string.Empty;
        var ignoreFileList = parameters.GetParameter("ignore_file_list");
        var showIgnored = _engine.BoolFromString(parameters.GetParameter("show_ignored", "false"));
        var hideFindings = _engine.BoolFromString(parameters.GetParameterResolved("hide_findings", defaultValue: "false"));
        var saveResultTo = parameters.GetParameterResolved("save_result_to").Trim();
        var reportText = parameters.GetParameterResolved("report_text").Trim();
        var excludeDocumentActionScripts = _engine.BoolFromString(parameters.GetParameterResolved("exclude_document_action_scripts", defaultValue: "false"));
        var saveDetailsTo = parameters.GetParameterResolved("save_details_to").Trim();
        var saveSuccessTo = parameters.GetParameterResolved("save_success_to").Trim();
        var saveErrorTo = parameters.GetParameterResolved("save_error_to").Trim();
        // These resets happen before the ignore check, so a skipped file ends with success "true",
        // an empty result and an empty error.
        if (!string.IsNullOrEmpty(saveErrorTo))
        {
            _engine.SetVariable(saveErrorTo, string.Empty);
        }

        if (!string.IsNullOrEmpty(saveResultTo))
        {
            _engine.SetVariable(saveResultTo, string.Empty);
        }

        if (!string.IsNullOrEmpty(saveSuccessTo))
        {
            _engine.SetVariable(saveSuccessTo, "true");
        }

        if (_context.IgnoreThisDocument(action, parameters.GetImplementationIndex(), true, file, ignoreFileList, showIgnored, _logger))
        {
            return;
        }

        // Loaded outside a using statement so the catch can log and return early; the using block
        // that follows disposes the document once it is open.
        PdfDocument doc;
        try
        {
            doc = _context.LoadPdfFile(_compatMode, file);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, ex.Message);
            // A missing file is not reported; it only sets success to false. Other load failures go
            // through HandleError, which can add a finding and set the success and error variables.
            if (!Common.PdfFileNotFound(ex, file))
            {
                _engine.HandleError(action: action, saveSuccessTo: saveSuccessTo, saveErrorTo: saveErrorTo, reportError: !hideFindings, subject: _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), wrappedErrorText: file);
            }
            else if (!string.IsNullOrEmpty(saveSuccessTo))
            {
                _engine.SetVariable(saveSuccessTo, "false");
            }
            return;
        }

        using (doc)
        {
            var foundText = string.Empty;
            var foundDetails = string.Empty;
            // Any stops at the first enumerated script action, so at most one action object is
            // created here; the lambda disposes it and returns true, which makes this a presence
            // test rather than a count.
            var hasJavaScript = doc.EnumerateJavascriptActions().Any(@do => { using (@do) { return true; } });

            if (hasJavaScript)
            {
                // foundText is the value later stored in save_result_to: "JavaScript" when
                // anything is found, otherwise empty.
                foundText = "JavaScript";
                foundDetails = "Document Level JavaScript found.";
                // report_text, when given, replaces the file name as the finding's text;
                // hide_findings suppresses both forms.
                if (!hideFindings && string.IsNullOrEmpty(reportText))
                {
                    _engine.Reporting.AddFinding(action, null, null, "Documents with Javascript in the document level catalog", false, false, false, file);
                }

                if (!hideFindings && !string.IsNullOrEmpty(reportText))
                {
                    _engine.Reporting.AddFinding(action, null, null, "Documents with Javascript in the document level catalog", false, false, false, reportText);
                }
            }

            if (!excludeDocumentActionScripts)
            {
                // Every trigger defined by the enum is queried; a trigger with no action, or whose
                // action has no script text, is skipped.
                foreach (var trigger in Enum.GetValues<PdfDocAActionType>())
                {
                    var additionalAction = doc.GetAAction(trigger);
                    var docAListJs = additionalAction?.GetJavaScript();
                    if (!string.IsNullOrEmpty(docAListJs))
                    {
                        // Trigger details are collected when save_result_to or save_details_to is
                        // set. An example result
                        // is "Document Level JavaScript found.|Document Action JavaScript found
                        // for X."
                        if (!string.IsNullOrEmpty(saveResultTo) || !string.IsNullOrEmpty(saveDetailsTo))
                        {
                            foundText = "JavaScript";
                            // Document-level text, when present, stays first and each trigger
                            // appends its own segment; the separator is inserted only when details
                            // already exist.
                            foundDetails += (foundDetails.Length == 0 ? string.Empty : "|") + $"Document Action JavaScript found for {trigger.GetName()}.";
                        }

                        if (!hideFindings && string.IsNullOrEmpty(reportText))
                        {
                            // One finding per trigger that has a script, so a document can produce
                            // several findings here in addition to the document-level one.
                            _engine.Reporting.AddFinding(action, null, null, "Documents with Javascript for the document scope " + trigger.GetName() + " action", false, false, false, file);
                        }

                        if (!hideFindings && !string.IsNullOrEmpty(reportText))
                        {
                            _engine.Reporting.AddFinding(action, null, null, "Documents with Javascript for the document scope " + trigger.GetName() + " action", false, false, false, reportText);
                        }
                    }
                }
            }

            // Written last, after both scans, so the stored values reflect both the catalog and
            // the trigger checks; an untouched foundText leaves the result empty, as it was
            // cleared above.
            if (!string.IsNullOrEmpty(saveResultTo))
            {
                _engine.SetVariable(saveResultTo, foundText);
            }

            if (!string.IsNullOrEmpty(saveDetailsTo))
            {
                _engine.SetVariable(saveDetailsTo, foundDetails);
            }
        }
    }
}
