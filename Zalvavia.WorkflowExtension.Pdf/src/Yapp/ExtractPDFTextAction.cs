/*
 * Reads the visible text of every page of a PDF through PDFium and passes it on to workflow
 * variables, an optional file and a report finding. Execute resolves all parameters first, then
 * asks the shared context whether to skip the document, and only then opens it with the inherited
 * _compatMode. Load failures and file-write failures go to the engine's error handling and end the
 * run before the success flag is set.
 */
using Zalvavia.PDFiumCore;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;

namespace Zalvavia.Workflow.Extension.Pdf.Yapp
{
    public class ExtractPDFTextAction : PdfiumAction, IWorkflowExtensionAction
    {
        /// <summary>
        /// Names of the parameters that Execute reads.
        /// </summary>
        public IEnumerable<string> Parameters { get; } = new HashSet<string>()
        {
            "pdf", "ignore_file_list", "show_ignored", "text_length", "random_selection", "random_text_min_length",
            "random_text_max_length", "report_error", "save_text_to_var", "save_text_to_file",
            "save_error_to", "save_success_to", "save_char_count_to", "warn_if_less_chars_found"
        };

        public ExtractPDFTextAction(IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context, ILogger<ExtractPDFTextAction> logger) : base(engine, backboneManager, context, logger)
        { }

        public virtual string Id => ActionIds.ExtractPDFText.ToString();

        public virtual string Category => "PDFIUM";

        public string Subject => "Misc";

        public string Name => "Extract Text";

        public string LicenseKey => "PDF";

        /// <summary>
        /// Takes the text of all pages (joined with line breaks), cut to text_length characters when
        /// that is above 0. With random_selection, a piece of random_text_min_length to
        /// random_text_max_length characters (defaults 50 and 200) from a random place is taken
        /// instead. The character count saved and checked against warn_if_less_chars_found is that
        /// of the whole text.
        /// </summary>
        public virtual void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            // A missing pdf parameter becomes an empty path instead of null.
            string pdfFile = parameters.GetParameterResolvedEx("pdf") ?? string.Empty;
            string ignoreFileList = parameters.GetParameter("ignore_file_list");
            bool showIgnored = _engine.BoolFromString(parameters.GetParameter("show_ignored", "false"));
            // Missing or unparsable numbers fall back to defaults. Here 0 means no length cut, and
            // 0 for warn_if_less_chars_found means no warning, since no text length is below 0.
            int textLength = int.TryParse(parameters.GetParameterResolved("text_length"), out var length) ? length : 0;
            bool randomSelection = _engine.BoolFromString(parameters.GetParameterResolved("random_selection", defaultValue: "false"));
            int randomMin = int.TryParse(parameters.GetParameterResolved("random_text_min_length"), out var min) ? min : 50;
            int randomMax = int.TryParse(parameters.GetParameterResolved("random_text_max_length"), out var max) ? max : 200;
            bool reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", defaultValue: "false"));
            string saveTextToVar = parameters.GetParameterResolved("save_text_to_var").Trim();
            string saveTextToFile = parameters.GetParameterResolved("save_text_to_file").Trim();
            string saveErrorTo = parameters.GetParameterResolved("save_error_to").Trim();
            string saveSuccessTo = parameters.GetParameterResolved("save_success_to").Trim();
            string saveCharCountTo = parameters.GetParameterResolved("save_char_count_to").Trim();
            int warnIfLess = int.TryParse(parameters.GetParameterResolved("warn_if_less_chars_found"), out var warn) ? warn : 0;

            // An ignored document ends the run here, before any file is opened or any variable is
            // set.
            if (_context.IgnoreThisDocument(action, parameters.GetImplementationIndex(), true, pdfFile, ignoreFileList, showIgnored, _logger))
                return;

            var text = new StringBuilder();
            try
            {
                // The ! only silences the compiler's null warning, and using disposes the document
                // when the try block ends.
                using var doc = _context.LoadPdfFile(_compatMode, pdfFile)!;
                for (var i = 0; i < doc.GetPageCount(); i++)
                {
                    // Each page and its text page are disposed at the end of its loop pass. A null
                    // page still adds an empty line, so every page adds exactly one line break.
                    using var page = doc.LoadPage(i);
                    using var textPage = page?.LoadTextPage();
                    text.AppendLine(textPage?.GetVisibleText(0, 0, 0, 0) ?? string.Empty);
                }
            }
            catch (Exception ex)
            {
                // Any exception from loading or reading the pages is logged and reported as an
                // unreadable document, and no output is saved.
                _logger.LogError(ex, ex.Message);
                _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), pdfFile, ex);
                return;
            }

            var allText = text.ToString();
            var result = allText;
            // For example, with 120 characters, min 50 and max 200, Min caps the length at 120, so
            // the piece is 50 to 120 long and starts between 0 and 120 minus that length. If max
            // is below min, Math.Max makes the length exactly min. Text no longer than min skips
            // this branch.
            if (randomSelection && allText.Length > randomMin)
            {
                var pieceLength = Random.Shared.Next(randomMin, Math.Max(randomMin, Math.Min(randomMax, allText.Length)) + 1);
                result = allText.Substring(Random.Shared.Next(allText.Length - pieceLength + 1), pieceLength);
            }
            else if (textLength > 0 && allText.Length > textLength)
            {
                result = allText[..textLength];
            }

            if (!string.IsNullOrEmpty(saveCharCountTo))
                _engine.SetVariable(saveCharCountTo, allText.Length.ToString());
            if (!string.IsNullOrEmpty(saveTextToVar))
                _engine.SetVariable(saveTextToVar, result);
            if (!string.IsNullOrEmpty(saveTextToFile))
            {
                try
                {
                    // A failed write ends the run here, so save_success_to stays unset even though
                    // the variables above were already set.
                    File.WriteAllText(saveTextToFile, result);
                }
                catch (Exception ex)
                {
                    _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, "Error saving text to : " + saveTextToFile, ex);
                    return;
                }
            }
            // Because of the Trim, whitespace and the per-page line breaks do not count toward the
            // threshold.
            if (allText.Trim().Length < warnIfLess)
                _engine.Reporting.AddFindingPdf(action, pdfFile, string.Empty, false, pdfFile, allText.Trim().Length.ToString());
            // This is reached only when loading and any file write have succeeded.
            if (!string.IsNullOrEmpty(saveSuccessTo))
                _engine.SetVariable(saveSuccessTo, bool.TrueString);
        }
    }
}
