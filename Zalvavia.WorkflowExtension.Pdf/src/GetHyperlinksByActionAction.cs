/*
 * Reports a PDF's hyperlinks whose action type matches a pattern, and optionally whose JavaScript
 * contains given text, and can gather the matches as XML in a workflow variable. Execute empties
 * the result variable, applies the ignore list, loads the PDF through the shared context and asks
 * it for the hyperlink list. Load failures other than a missing file are passed to the engine's
 * error handler. Each matching link becomes a finding unless findings are hidden, and is added to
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

    public class GetHyperlinksByActionAction : PdfiumAction, IWorkflowExtensionAction
    {
        public GetHyperlinksByActionAction(
            IWorkflowEngine engine,
            IBackboneManager backboneManager,
            IPdfWorkflowContext context,
            ILogger<GetHyperlinksByActionAction> logger)
            : base(engine, backboneManager, context, logger)
        {
        }

        public virtual string Id => ActionIds.GetHyperlinksByAction.ToString();

        public virtual string Category => "PDFIUM";

        public string Subject => "Hyperlinks";

        public string Name => "Hyperlinks, by Action type";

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

            // Emptying the result first means an ignored or unreadable document leaves an empty
            // variable rather than XML from an earlier run.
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

                // A missing file is only logged; every other load failure is reported as a
                // corrupted or invalid document.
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
                var links = _context.GetHyperlinks(pdfParam, pdfDoc, processMultiActions, caseSensitive, false, false, _logger);
                var resultXml = new XmlDocument();
                resultXml.AppendChild(resultXml.Child("root", ""));

                // A link passes when it has an action and that action matches action_types, where
                // "*" accepts all and any other value is a case-insensitive regex. For example,
                // "URI|Launch" accepts either, and an empty pattern matches every action. A
                // non-empty search_javascript_for also requires the link's JavaScript to contain
                // that text, with case-sensitive ordinal comparison.
                foreach (var info in links.Where(info => !string.IsNullOrEmpty(info.Action)
                    && (typeActions.Equals("*") || Regex.IsMatch(info.Action, typeActions, RegexOptions.IgnoreCase))
                    && (string.IsNullOrEmpty(filterJSCode) || (!string.IsNullOrEmpty(info.JSCode) && info.JSCode.Contains(filterJSCode)))))
                {
                    if (!hideFindings)
                    {
                        // The page is zero-padded to six digits, so page 12 is reported as
                        // "000012" and text ordering of findings follows page order.
                        _engine.Reporting.AddFinding(action, null, null, "Hyperlinks with specified action type(s)", false, false, false, new string[]
                        {
                            pdfParam,
                            info.Page.ToString("000000"),
                            info.Action
                        });
                    }

                    if (!string.IsNullOrEmpty(saveVarParam))
                    {
                        info.AddLinkToVar(resultXml, false);
                    }
                }

                if (!string.IsNullOrEmpty(saveVarParam))
                {
                    // The XML is stored one step removed: for save_result_to "links", "links"
                    // holds "links_" and "links_" holds the root document with the matching links.
                    _engine.SetVariable(saveVarParam, saveVarParam + "_");
                    _engine.SetVariable(saveVarParam + "_", resultXml.OuterXml);
                }
            }
        }
    }
}
