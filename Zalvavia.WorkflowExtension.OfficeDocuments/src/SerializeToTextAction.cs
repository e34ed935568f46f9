/*
 * Extracts the text of a Word document's body into one string stored in a workflow variable.
 * Execute opens the document through the word manager and passes each top-level body element to
 * the recursive SerializeToText. That method skips property and bookmark elements and descends
 * through tables, rows, cells and any other container. Each paragraph that passes a style filter
 * goes to an output callback, which appends its text to a shared StringBuilder. Output follows
 * document order, depth first.
 */
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Wordprocessing;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System;

namespace Zalvavia.Workflow.Extension.OfficeDocuments
{
    public class SerializeToTextAction : IWorkflowExtensionAction
    {
        readonly IWorkflowEngine _engine;
        private readonly IWordManager _wordManager;

        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            "save_error_to",
            "save_success_to",
            "report_error",
            "file_path",
            "save_result_to",
            "limit_to_style"
        };

        public SerializeToTextAction(IWorkflowEngine engine, IWordManager wordManager)
        {
            _engine = engine;
            _wordManager = wordManager;
        }

        public string Id => ActionIds.SerializeToText.ToString();

        public string Category => "Office Documents";

        public string Subject => "Word documents";

        public string Name => "Serialize to Text";

        public string LicenseKey => "General";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            var saveErrorTo = parameters.GetParameterResolved("save_error_to");
            var saveSuccessTo = parameters.GetParameterResolved("save_success_to");
            var saveResultTo = parameters.GetParameterResolved("save_result_to");
            var reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));
            var filePath = parameters.GetParameterResolved("file_path");
            string limitToStyle = parameters.GetParameterResolved("limit_to_style");

            if (!string.IsNullOrEmpty(saveSuccessTo))
            {
                _engine.SetVariable(saveSuccessTo, true);
            }

            var resultBuilder = new StringBuilder();

            try
            {
                // The using declaration disposes the document when the try block ends, including
                // when an exception leaves it.
                using var document = _wordManager.OpenDocument(filePath, false);
                var children = document.Document.MainDocumentPart?.Document.Body?.ChildElements;

                // A document without a main part or body yields null here, and the stored result
                // is then an empty string.
                if (children != null)
                {
                    foreach (var element in children.Value)
                    {
                        // With no style given every paragraph passes. Otherwise the comparison is
                        // case-sensitive, and a paragraph with no style id gives null, which never
                        // matches.
                        Func<Paragraph, bool> outputPredicate = string.IsNullOrEmpty(limitToStyle) ? paragraph => true : paragraph => limitToStyle.Equals(paragraph.ParagraphProperties?.ParagraphStyleId?.Val?.Value);

                        SerializeToTextAction.SerializeToText(element, outputPredicate, (paragraph, result) => paragraph.AppendParagraphText(result), resultBuilder);
                    }
                }
            }
            catch (Exception exception)
            {
                _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, string.Empty, _engine.Localization.AddWrapperWithDefault(
                    "i18n_office_error_cannot_extract_text",
                    "Unable to extract the text from the word document."
                ), exception);
            }

            // The result is saved even after an error, so it holds whatever text was appended
            // before the exception.
            if (!string.IsNullOrEmpty(saveResultTo))
            {
                _engine.SetVariable(saveResultTo, resultBuilder.ToString());
            }
        }

        /// <summary>
        /// Recursive walker: callers supply both the filter and the output action, so this method
        /// only decides which elements are skipped, emitted or descended into.
        /// </summary>
        internal static void SerializeToText(OpenXmlElement element, Func<Paragraph, bool> outputPredicate, Action<Paragraph, StringBuilder> output, StringBuilder resultBuilder)
        {
            switch (element)
            {
                // These elements and their children are skipped outright, so text is never taken
                // from properties or bookmarks.
                case TableProperties:
                case TableCellProperties:
                case ParagraphProperties:
                case SectionProperties:
                case BookmarkStart:
                case BookmarkEnd:
                    break;

                // A paragraph is not descended into; whatever it contains is left to the output
                // action.
                case Paragraph paragraph:
                    {
                        if (outputPredicate(paragraph))
                        {
                            output(paragraph, resultBuilder);
                        }

                        break;
                    }

                case Table table:
                    {
                        // Only row children are visited, so any other direct child of the table is
                        // ignored.
                        foreach (var tableRow in table.ChildElements.OfType<TableRow>())
                        {
                            SerializeToText(tableRow, outputPredicate, output, resultBuilder);
                        }
                        break;
                    }

                case TableRow tableRow:
                    {
                        foreach (var subElement in tableRow.ChildElements)
                        {
                            SerializeToText(subElement, outputPredicate, output, resultBuilder);
                        }
                        break;
                    }

                case TableCell tableCell:
                    {
                        foreach (var subElement in tableCell.ChildElements)
                        {
                            SerializeToText(subElement, outputPredicate, output, resultBuilder);
                        }
                        break;
                    }

                // Any element type not listed, such as a structured document tag, is descended
                // into so that paragraphs nested inside it are still extracted.
                default:
                    {
                        foreach (var subElement in element.ChildElements)
                        {
                            SerializeToText(subElement, outputPredicate, output, resultBuilder);
                        }
                        break;
                    }
            }
        }
    }
}
