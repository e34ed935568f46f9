/*
 * Reports a PDF's bookmarks whose action type matches a pattern, and optionally whose JavaScript
 * contains given text, and can collect the matches as XML in a workflow variable. Execute clears
 * the result variable, applies the ignore list, loads the PDF through the shared context and asks
 * it for the bookmark list. Load failures other than a missing file go to the engine's error
 * handler. Each matching bookmark becomes a finding unless findings are hidden, and is added to
 * the result XML when a result variable is named.
 */
using Zalvavia.PDFiumCore;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Pdf
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Text.RegularExpressions;
    using System.Xml;
    using Zalvavia.Workflow.Common;

    public class GetBookmarksByActionAction : PdfiumAction, IWorkflowExtensionAction
    {
        public GetBookmarksByActionAction(
            IWorkflowEngine engine,
            IBackboneManager backboneManager,
            IPdfWorkflowContext context,
            ILogger<GetBookmarksByActionAction> logger)
            : base(engine, backboneManager, context, logger)
        {
        }

        public virtual string Id => ActionIds.GetBookmarksByAction.ToString();

        public virtual string Category => "PDFIUM";

        public string Subject => "Bookmarks";

        public string Name => "Bookmarks, by Action type";

        public string LicenseKey => "PDF";

        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            "pdf",
            "ignore_file_list",
            "show_ignored",
            "action_types",
            "search_javascript_for",
            "hide_findings",
            "save_result_to"
        };

        public virtual void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            var pdfParam = parameters.GetParameterResolvedEx("pdf") ?? string.Empty;
            var ignoreFileList = parameters.GetParameter("ignore_file_list");
            var typeActions = parameters.GetParameterResolved("action_types") ?? string.Empty;
            var filterJSCode = parameters.GetParameterResolved("search_javascript_for");
            var showIgnoredParam = _engine.BoolFromString(parameters.GetParameter("show_ignored", "false"));
            var hideFindings = _engine.BoolFromString(parameters.GetParameterResolved("hide_findings", false, "false"));
            var saveVarParam = parameters.GetParameterResolved("save_result_to").Trim();
            var saveSuccessParam = parameters.GetParameterResolved("save_success_to");
            var saveErrorToParam = parameters.GetParameterResolved("save_error_to");
            var processMultiActions = _engine.BoolFromString(parameters.GetParameterResolved("process_multi_actions", false, "false"));
            var caseSensitive = parameters.GetParameterResolved("case_sensitive");

            // The result variable is emptied before the ignore check and the load, so an ignored
            // or unreadable document leaves it empty rather than holding XML from an earlier run.
            if (!string.IsNullOrEmpty(saveVarParam))
            {
                _engine.SetVariable(saveVarParam, string.Empty);
            }

            if (_context.IgnoreThisDocument(
                action,
                parameters.GetImplementationIndex(),
                true,
                pdfParam,
                ignoreFileList,
                showIgnoredParam,
                _logger))
            {
                return;
            }

            PdfDocument? pdfDoc;
            try
            {
                pdfDoc = _context.LoadPdfFile(_compatMode, pdfParam);
            }
            catch (Exception ex)
            {
                // If a major error happens here that hasn't been handled by a more specific code, then handle it as a corrupted file error.
                _logger.LogError(ex, ex.Message);

                // Only failures that are not a missing file are reported, as a corrupted or
                // invalid document; a missing file is just logged.
                if (!Common.PdfFileNotFound(ex, pdfParam))
                {
                    _engine.HandleError(
                        action, 
                        saveSuccessParam, 
                        saveErrorToParam, 
                        !hideFindings, 
                        _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"),
                        pdfParam);
                }

                return;
            }

            using (pdfDoc)
            {
                var links = _context.GetBookmarks(pdfParam, pdfDoc, processMultiActions, caseSensitive, false, false, _logger);
                var resultXml = new XmlDocument();
                resultXml.AppendChild(resultXml.Child("root", ""));

                // A bookmark passes when it has an action and that action matches action_types,
                // where the literal "*" accepts all and anything else is a case-insensitive regex.
                // So "JavaScript|Launch" accepts either, and an empty pattern accepts everything.
                // If search_javascript_for is set, the bookmark's JavaScript must also contain
                // that text, compared case-sensitively and ordinally.
                foreach (var info in links.Where(info => !string.IsNullOrEmpty(info.Action)
                    && (typeActions.Equals("*") || Regex.IsMatch(info.Action, typeActions, RegexOptions.IgnoreCase))
                    && (string.IsNullOrEmpty(filterJSCode) || (!string.IsNullOrEmpty(info.JSCode) && info.JSCode.Contains(filterJSCode)))))
                {
                    if (!hideFindings)
                    {
                        // Finding columns are the PDF path, the bookmark name and its action.
                        _engine.Reporting.AddFinding(action, null, null, "Bookmarks with specified action type(s)", false, false, false, new string[]
                            {
                                pdfParam,
                                info.Name,
                                info.Action
                        });
                    }

                    if (!string.IsNullOrEmpty(saveVarParam))
                    {
                        info.AddLinkToVar(resultXml, true);
                    }
                }

                if (!string.IsNullOrEmpty(saveVarParam))
                {
                    // The named variable receives the name of a second variable, its own name with
                    // an underscore added, which holds the XML. For save_result_to "marks",
                    // "marks" holds "marks_" and "marks_" holds the root document.
                    _engine.SetVariable(saveVarParam, saveVarParam + "_");
                    _engine.SetVariable(saveVarParam + "_", resultXml.OuterXml);
                }
            }
        }
    }
}
