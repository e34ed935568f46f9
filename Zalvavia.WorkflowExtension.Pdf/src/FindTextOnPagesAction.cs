/*
 * Searches the selected pages of one PDF for one or more strings and records every match as XML.
 * Execute reads its parameters and returns early for ignored documents. It then opens the file,
 * switches the thread culture for the rest of the work, and restores it in the finally block. For
 * each selected page it loads a text page per search term, walks all matches, and adds a page
 * element with hit children under a single root. The XML can then be written to a file, stored in
 * a variable, and summarised in the report as a compact list of page numbers.
 */
using System.Collections.Concurrent;
using System.Xml;
using Zalvavia.PDFiumCore;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Pdf;

public class FindTextOnPagesAction : PdfiumAction, IWorkflowExtensionAction
{
    #region IWorkflowExtensionAction Members

    /// <summary>
    /// These are the listed parameter names, but Execute treats any parameter whose name starts
    /// with "text" as a search term, not only "text" itself.
    /// </summary>
    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "pdf",
        "ignore_file_list",
        "pages",
        "show_ignored",
        "save_result_to_var",
        "save_result_to_file",
        "show_in_report",
        "save_error_to",
        "save_success_to",
        "report_error",
        "text",
        "separator"
    };

    public FindTextOnPagesAction(IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context,
        ILogger<FindTextOnPagesAction> logger)
        : base(engine, backboneManager, context, logger)
    {
    }

    public virtual string Id => ActionIds.FindTextOnPages.ToString();
    public virtual string Category => "PDFIUM";
    public string Subject => "Pages";
    public string Name => "Find text on pages";
    public string LicenseKey => "PDF";

    public virtual void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        #region Get required parameters

        var pdfFilePath = parameters.GetParameterResolvedEx("pdf") ?? string.Empty;
        var dynamicIgnoreList = parameters.GetParameter("ignore_file_list", null);
        var pagesSelector = parameters.GetParameterResolved("pages");
        var showIgnored = _engine.BoolFromString(parameters.GetParameter("show_ignored", "false"));
        var varToSaveResultTo = parameters.GetParameter("save_result_to_var", string.Empty);
        var fileToSaveResultTo = parameters.GetParameterResolved("save_result_to_file");
        var addResultToReport = _engine.BoolFromString(parameters.GetParameter("show_in_report", "false"));
        var errorVarName = parameters.GetParameterResolved("save_error_to");
        var successVarName = parameters.GetParameterResolved("save_success_to");
        var reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", "false"));
        var separator = parameters.GetParameterResolved("separator");

        #endregion

        // Stops before opening the file when the document is on the ignore list; no output
        // variable is reset or written in that case.
        if (_context.IgnoreThisDocument(action, parameters.GetImplementationIndex(), true, pdfFilePath,
                dynamicIgnoreList, showIgnored, _logger))
            return;

        PdfDocument document;
        try
        {
            document = _context.LoadPdfFile(_compatMode, pdfFilePath);
        } catch (Exception e)
        {
            _logger.LogError(e, e.Message);
            // A file that cannot be opened is reported through the engine. When an error variable
            // is named, it also gets a fixed message. The method then ends before the culture is
            // changed.
            _engine.HandleError(action, successVarName, errorVarName, reportError, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), pdfFilePath);
            if (!string.IsNullOrEmpty(errorVarName))
                _engine.SetVariable(errorVarName, "Could not open document");
            return;
        }

        using var doc = document;
        var currentCulture = Thread.CurrentThread.CurrentCulture;
            
        // Numbers turned into strings below, such as the coordinates in text_pos, follow this
        // culture. The previous culture is restored in the finally block, even on an early return
        // or an exception.
        Thread.CurrentThread.CurrentCulture = Common.UsEnglishCulture;

        try
        {
            // Reset out values
            if (!string.IsNullOrEmpty(errorVarName))
                _engine.SetVariable(errorVarName, string.Empty);

            // Success is set to "true" before any searching; the later error paths pass this
            // variable name on to HandleError.
            if (!string.IsNullOrEmpty(successVarName))
                _engine.SetVariable(successVarName, "true");

            var texts = new List<string>();
            // Collects the value of every parameter whose name starts with "text"; null or empty
            // values are skipped. With no terms, no page elements are created and the output is
            // just an empty root element.
            foreach (var parameterName in parameters.Names)
            {
                if (!parameterName.StartsWith("text"))
                    continue;
                var textToFind = parameters.GetParameterResolved(parameterName);
                if (!string.IsNullOrEmpty(textToFind))
                    texts.Add(textToFind);
            }
                
            var results = new XmlDocument();
            results.AppendChild(results.CreateElement("root"));
            var pagesWithFind = new List<string>();

            try
            {
                var pageCount = doc.GetPageCount();

                // When the selector cannot be parsed, every page of the document is selected.
                var selection = PageSelection.TryParse(pagesSelector, pageCount, out var pageList) ?
                    pageList : new PageSelection(true, pageCount);

                // Page indices are zero-based here; the number attribute written below adds one,
                // so the first page is reported as 1.
                for (var pageIndex = 0; pageIndex < pageCount; pageIndex++)
                {
                    if (!selection.IsPageSelected(pageIndex))
                        continue;

                    using var page = doc.LoadPage(pageIndex);
                    if (page is null)
                        continue;

                    // Created on the first match only, so pages without matches leave no element
                    // in the result.
                    XmlNode pageNode = null;
                    foreach (var text in texts)
                    {
                        // Each collected value may hold several terms joined by the separator
                        // parameter, and empty pieces are dropped; for example "a;;b" with
                        // separator ";" searches "a" and then "b".
                        foreach (var textToFind in text.Split(separator, StringSplitOptions.RemoveEmptyEntries))
                        {
                            // A fresh text page is loaded, and disposed again, for every search
                            // term rather than once per page.
                            using var tx = page?.LoadTextPage();
                            // parse text in textpage
                            if (tx == null)
                              continue;
                            
                            using var search = tx.NewSearch(textToFind);
                            if (search is null)
                                continue;

                            // Each FindNext moves to the next match. GetResultIndex and
                            // GetResultCount give that match's starting character index and
                            // length, which feed both the text extraction and the rectangle
                            // lookup.
                            while (search.FindNext())
                            {                                                            
                                var foundIndex = search.GetResultIndex();
                                var foundCount = search.GetResultCount();

                                var foundText = tx.GetText(foundIndex, foundCount);
                                // Only the first rectangle is kept, so a match covered by several
                                // rectangles reports the position of its first part. If no
                                // rectangle comes back, First throws and the catch below ends the
                                // scan.
                                var foundRect = tx.GetRects(foundIndex, foundCount).
                                    First();
                               
                                if (pageNode == null)
                                {
                                    pageNode = results.DocumentElement.AppendChild(
                                    XmlHelper.Child(results, "page", string.Empty,
                                        XmlHelper.Attr(results, "number", (pageIndex + 1).ToString())));
                                }
                                // The page node's own attributes hold the latest hit; every hit is
                                // also kept as its own child element of the page node.
                                var foundPos = foundRect.left + "," + foundRect.top + "," + foundRect.width + "," + foundRect.height;
                                // Appending an attribute whose name the node already has replaces
                                // the existing one, which is how these two end up holding the
                                // latest match.
                                pageNode.Attributes.Append(XmlHelper.Attr(results, "text_found", foundText));
                                pageNode.Attributes.Append(XmlHelper.Attr(results, "text_pos", 
                                    foundPos));
                                var hitNode = results.CreateElement("hit");
                                hitNode.SetAttribute("text_found", foundText);
                                hitNode.SetAttribute("text_pos", foundPos);
                                pageNode.AppendChild(hitNode);

                            }                            
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while loading pages or searching ends the scan, but execution
                // continues, so matches found up to that point are still saved and stored.
                _engine.HandleError(action, successVarName, errorVarName, reportError, string.Empty,
                    "Error processing: " + pdfFilePath, ex);
            }

            // A failed save is reported but does not stop the variable and report steps that
            // follow.
            if (!string.IsNullOrEmpty(fileToSaveResultTo))
                try
                {
                    results.Save(fileToSaveResultTo);
                }
                catch (Exception ex)
                {
                    _engine.HandleError(action, successVarName, errorVarName, reportError, string.Empty,
                        "Error saving text to : " + fileToSaveResultTo, ex);
                }

            // The variable receives the whole XML text, even when nothing matched.
            if (!string.IsNullOrEmpty(varToSaveResultTo))
                _engine.SetVariableWithIndirection(varToSaveResultTo, results.OuterXml);

            // Without report output the method ends here; the culture is still restored by the
            // finally block.
            if (!addResultToReport)
                return;

            // Page elements are only created on a match, so every one carries text_found and this
            // collects all matched one-based page numbers in page order.
            foreach (XmlNode node in results.SelectNodes("//page[@text_found]"))
                pagesWithFind.Add(node.Attributes["number"].Value);

            if (pagesWithFind.Any())
            {
                var summary = string.Empty;
                pagesWithFind = Common.OptimizeSummary(pagesWithFind, _logger);

                foreach (var index in pagesWithFind)
                {
                    // A "-1" entry adds a single "-" (never two in a row), and any other entry is
                    // appended followed by ", ". For a list 1, -1, 4, 7 the loop builds "1, -4, 7,
                    // ", which the trimming and replacements below turn into "1-4, 7".
                    summary += index.Equals("-1") ? !summary.EndsWith("-") ? "-" : "" : index + ", ";
                }
                    
                if (summary.EndsWith(", ")) summary = summary.Remove(summary.Length - 2);
                summary = summary.Replace(",-", "-");
                summary = summary.Replace(", -", "-");

                // Adds one finding per document, holding the matched pages in the compact form
                // built above.
                _engine.Reporting.AddFinding(action, null, null,
                    string.Empty, false, false, false,
                    pdfFilePath,
                    summary);
            }

            return;
        }
        finally
        {
            Thread.CurrentThread.CurrentCulture = currentCulture;
        }
    }

    #endregion
}
