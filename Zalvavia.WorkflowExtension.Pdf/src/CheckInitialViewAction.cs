/*
 * Checks a PDF's initial-view settings and turns the result into report findings. Execute reads
 * the parameters and clears the optional result variable. It then lets the context skip ignored
 * documents, opens the file, and asks the context's CheckMagnificationAndPageLayout for a flags
 * string. Substring tests on that string, gated by substring tests on the options parameter,
 * decide which findings are added: a localized default message with the file path, or the caller's
 * report_text in its place. The flags can also be stored in a workflow variable, and once the
 * document is open it is disposed on every path.
 */
using Zalvavia.PDFiumCore;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;

namespace Zalvavia.Workflow.Extension.Pdf
{
    public class CheckInitialViewAction : PdfiumAction, IWorkflowExtensionAction
    {
        /// <summary>
        /// Parameter names this action accepts, held in a HashSet so each name appears once.
        /// </summary>
        public System.Collections.Generic.IEnumerable<string> Parameters { get; } = new HashSet<string> { "pdf", "ignore_file_list", "options", "allow_single_page_layout", "show_ignored", "check_for_document_level_javascript", "hide_findings", "save_result_to", "report_text" };
        public CheckInitialViewAction(IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context, ILogger<CheckInitialViewAction> logger) : base(engine, backboneManager, context, logger) { }
        public virtual string Id => ActionIds.CheckInitialView.ToString();

        public virtual string Category => "PDFIUM";
        public string Subject => "Misc";
        public string Name => "Initial view";
        public string LicenseKey => "PDF";

        /// <summary>
        /// Runs the check for one document and reports outcomes through _engine (variables,
        /// findings, HandleError) rather than through a return value.
        /// </summary>
        public virtual void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            string pdf = parameters.GetParameterResolvedEx("pdf");
            string ignoreList = parameters.GetParameter("ignore_file_list");
            // A missing options value becomes empty, so every options.Contains test below is false
            // and no finding is added; only the result variable receives the flags.
            string options = parameters.GetParameter("options") ?? string.Empty;
            // allow_single_page_layout and hide_findings default to "false" when absent, and both
            // go through BoolFromString.
            bool allowSinglePageLayout = _engine.BoolFromString(parameters.GetParameterResolved("allow_single_page_layout", true, "false"));
            bool showIgnored = _engine.BoolFromString(parameters.GetParameter("show_ignored", "false"));
            bool checkForDocLevelJavascript = _engine.BoolFromString(parameters.GetParameter("check_for_document_level_javascript", "false"));
            bool hideFindings = _engine.BoolFromString(parameters.GetParameterResolved("hide_findings", false, "false"));
            string saveResultTo = parameters.GetParameterResolved("save_result_to", false, string.Empty).Trim();
            string reportText = parameters.GetParameterResolved("report_text", false, string.Empty).Trim();
            // Clears the result variable first, so a skipped or unopenable document leaves it
            // empty instead of holding an earlier value.
            if (!string.IsNullOrEmpty(saveResultTo))
            {
                _engine.SetVariable<string>(saveResultTo, string.Empty);
            }
            // check it
            if (_context.IgnoreThisDocument(action, parameters.GetImplementationIndex(), true, pdf, ignoreList, showIgnored, _logger, true))
                return;
            PdfDocument document;
            // open pdf
            try
            {
                document = _context.LoadPdfFile(_compatMode, pdf);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
                // A failure that Common.PdfFileNotFound matches is only logged; any other load
                // failure is reported as a corrupted or invalid document. Either way the action
                // stops here.
                if (!Common.PdfFileNotFound(ex, pdf))
                {
                    _engine.HandleError(action, string.Empty, string.Empty, false, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), pdf, null);
                }
                return;
            }
            try
            {
                // The returned flags are only searched for substrings, such as "layout" or
                // "[no_bookmarks_but_pane_visible]".
                string resultFlags = _context.CheckMagnificationAndPageLayout(document, allowSinglePageLayout, checkForDocLevelJavascript, _logger, _compatMode);
                if (!string.IsNullOrEmpty(saveResultTo))
                {
                    _engine.SetVariable<string>(saveResultTo, resultFlags);
                    // report_text is resolved again after the variable is written, so a report
                    // text that refers to the saved variable sees the new flags.
                    reportText = parameters.GetParameterResolved("report_text", false, string.Empty).Trim();
                }
                // A layout finding needs both the flag from the check and the word "layout"
                // somewhere in options.
                if (resultFlags.Contains("layout") && (options.Contains("layout")))
                {
                    // At most one of the two AddFinding calls runs. The default message is added
                    // when report_text is empty and the custom text when it is set. Neither is
                    // added when hide_findings is true.
                    if (!hideFindings && string.IsNullOrEmpty(reportText))
                    {
                        _engine.Reporting.AddFinding(action, detail: null, modParams: null, subjectDetailsText: null, overrideActivitySubject: false, useRawText: false, allowDuplicates: false, new string[] { pdf, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_invalid_layout_or_magnification") });
                    }
                    if (!(hideFindings || string.IsNullOrEmpty(reportText)))
                    {
                        _engine.Reporting.AddFinding(action, detail: null, modParams: null, subjectDetailsText: null, overrideActivitySubject: false, useRawText: false, allowDuplicates: false, new string[] { reportText });
                    }
                }
                // Only one bookmarks-pane branch runs: the first one whose keyword is a substring
                // of options.
                if (options.Contains("no_bookmarks_pane"))
                {
                    if (resultFlags.Contains("[no_bookmarks_but_pane_visible]"))
                    {
                        if (!hideFindings && string.IsNullOrEmpty(reportText))
                        {
                            _engine.Reporting.AddFinding(action, detail: null, modParams: null, subjectDetailsText: null, overrideActivitySubject: false, useRawText: false, allowDuplicates: false, new string[] { pdf, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_bookmarks_panel_visible_but_should_not") });
                        }
                        if (!(hideFindings || string.IsNullOrEmpty(reportText)))
                        {
                            _engine.Reporting.AddFinding(action, detail: null, modParams: null, subjectDetailsText: null, overrideActivitySubject: false, useRawText: false, allowDuplicates: false, new string[] { reportText });
                            // Returning from inside the try still runs the finally block, so the
                            // document is disposed.
                            return;
                        }
                    }
                }
                else if (options.Contains("bookmarks_pane"))
                {
                    if (resultFlags.Contains("[bookmarks_but_pane_not_visible]"))
                    {
                        if (!hideFindings && string.IsNullOrEmpty(reportText))
                        {
                            _engine.Reporting.AddFinding(action, detail: null, modParams: null, subjectDetailsText: null, overrideActivitySubject: false, useRawText: false, allowDuplicates: false, new string[] { pdf, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_bookmarks_panel_not_visible") });
                        }
                        if (!(hideFindings || string.IsNullOrEmpty(reportText)))
                        {
                            _engine.Reporting.AddFinding(action, detail: null, modParams: null, subjectDetailsText: null, overrideActivitySubject: false, useRawText: false, allowDuplicates: false, new string[] { reportText });
                            return;
                        }
                    }
                }
                else if (options.Contains("bookmarks_pane_always"))
                {
                    if (resultFlags.Contains("[bookmarks_but_pane_not_visible]"))
                    {
                        if (!hideFindings && string.IsNullOrEmpty(reportText))
                        {
                            _engine.Reporting.AddFinding(action, detail: null, modParams: null, subjectDetailsText: null, overrideActivitySubject: false, useRawText: false, allowDuplicates: false, new string[] { pdf, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_bookmarks_panel_not_visible") });
                        }
                        if (!(hideFindings || string.IsNullOrEmpty(reportText)))
                        {
                            _engine.Reporting.AddFinding(action, detail: null, modParams: null, subjectDetailsText: null, overrideActivitySubject: false, useRawText: false, allowDuplicates: false, new string[] { reportText });
                        }
                    }
                }
            }
            finally
            {
                // Disposing here covers normal completion, the early returns above, and any
                // exception thrown by the check.
                if (document != null)
                    document.Dispose();
            }
        }
    }
}
