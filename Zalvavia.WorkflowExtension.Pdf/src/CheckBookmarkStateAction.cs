/*
 * Implements a workflow action that checks whether the bookmarks of a PDF are expanded or
 * collapsed, as expected_state demands, at one bookmark level or, with level -1, at all levels.
 * Execute clears the XML result variable, skips ignored documents, validates expected_state and
 * then loads the document; a load failure does not end the run but is carried in the local line
 * text. Each distinct bookmark is written into an XML tree and checked, any mismatch sets the
 * single finding, and the tree is finally saved to a variable, a file or both.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using Zalvavia.Workflow.Common;
using System.Xml;
using Zalvavia.Workflow.Engine;
using Zalvavia.PDFiumCore;

namespace Zalvavia.Workflow.Extension.Pdf;

public class CheckBookmarkStateAction(IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context, ILogger<CheckBookmarkStateAction> logger) : PdfiumAction(engine, backboneManager, context, logger), IWorkflowExtensionAction
{
    /// <summary>
    /// Names advertised for the action; process_multi_actions and case_sensitive are also read,
    /// with defaults.
    /// </summary>
    public IEnumerable<string> Parameters { get; } = new HashSet<string> { "pdf", "ignore_file_list", "expected_state", "bookmark_level", "show_ignored", "hide_findings", "save_result_to_var", "save_result_to_file", "report_text", "save_success_to", "save_error_to", "require_bookmarks" };

    public virtual string Id => ActionIds.CheckBookmarkState.ToString();

    public virtual string Category => "PDFIUM";

    public string Subject => "Bookmarks";

    public string Name => "Bookmarks collapsed/expanded";

    public string LicenseKey => "PDF";

    public virtual void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string pdf = parameters.GetParameterResolvedEx("pdf");
        string ignoreList = parameters.GetParameter("ignore_file_list");
        // The default "false" is not a number, so a missing bookmark_level parses to level 0
        // below. The raw text is kept for the report message.
        string level = parameters.GetParameter("bookmark_level", "false");
        string expectedState = parameters.GetParameter("expected_state", "false");
        bool isIgnoredShouldBeShown = _engine.BoolFromString(parameters.GetParameter("show_ignored", "false"));
        bool requireBookmarks = _engine.BoolFromString(parameters.GetParameterResolved("require_bookmarks", false, "false"));
        bool processMultiActions = _engine.BoolFromString(parameters.GetParameterResolved("process_multi_actions", false, "false"));
        string caseSensitive = parameters.GetParameterResolved("case_sensitive", false, string.Empty);
        bool hideFindings = _engine.BoolFromString(parameters.GetParameterResolved("hide_findings", false, "false"));
        string saveResultToVar = parameters.GetParameterResolved("save_result_to_var", false, string.Empty).Trim();
        string saveResultToFile = parameters.GetParameterResolved("save_result_to_file", false, string.Empty).Trim();
        string saveResultOnSuccessTo = parameters.GetParameterResolved("save_success_to", false, string.Empty);
        string saveResultOnError = parameters.GetParameterResolved("save_error_to", false, string.Empty);
        string reportText = parameters.GetParameterResolved("report_text", false, string.Empty).Trim();

        // The variable is cleared before the ignore check, so an ignored document leaves it empty
        // rather than holding an earlier value.
        if (!string.IsNullOrEmpty(saveResultToVar))
        {
            _engine.SetVariable(saveResultToVar, string.Empty);
        }

        if (_context.IgnoreThisDocument(action, parameters.GetImplementationIndex(), true, pdf, ignoreList, isIgnoredShouldBeShown, _logger))
        {
            return;
        }

        int iLevel;
        iLevel = int.TryParse(level, out var intLevel) ? intLevel : 0;
        // Only "expanded" or "collapsed", in any letter case, pass. Anything else, including the
        // default "false", is reported as an error before the document is loaded.
        if (!(string.Equals("expanded", expectedState, StringComparison.InvariantCultureIgnoreCase) || string.Equals("collapsed", expectedState, StringComparison.InvariantCultureIgnoreCase)))
        {
            _engine.HandleError(action, saveResultOnSuccessTo, saveResultOnError, !hideFindings, string.Empty, "Please specify the expected_state", null);
            return;
        }

        string line = string.Empty;
        // Starts as null so that, after a failed load, the code below still runs with no document.
        PdfDocument? doc = null;

        try
        {
            doc = _context.LoadPdfFile(_compatMode, pdf);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, ex.Message);
            if (!Common.PdfFileNotFound(ex, pdf))
            {
                _engine.HandleError(action, saveResultOnSuccessTo, saveResultOnError, !hideFindings, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), pdf, null);
            }
            if (!string.IsNullOrEmpty(saveResultOnError))
            {
                _engine.SetVariable(saveResultOnError, "Could not open document");
            }
            if (!string.IsNullOrEmpty(saveResultOnSuccessTo))
            {
                _engine.SetVariable(saveResultOnSuccessTo, "false");
            }
            // This marker, unlike a return, lets the run go on to report the load failure and save
            // the XML with only its root element.
            line = "error loading file";
        }
        // A using statement on a null reference is allowed and disposes nothing, which is the
        // failed-load path.
        using (doc)
        {           
            // write to xml file
            XmlDocument xml = new XmlDocument();
            xml.AppendChild(XmlHelper.Child(xml, "root", string.Empty));
            if (doc != null)
            {
                var bookmarks = _context.GetBookmarks(pdf, doc, processMultiActions, caseSensitive, false, false, _logger);
                if (!string.IsNullOrEmpty(saveResultOnSuccessTo))
                {
                    // Success starts as "true" and is overwritten with "false" by each mismatch
                    // below, so any failed bookmark leaves it "false".
                    _engine.SetVariable(saveResultOnSuccessTo, "true");
                }
                if (doc.EnumerateBookmarks().Any())
                {
                    // IDs already handled: each bookmark ID is written and checked only once, at
                    // its first occurrence in the list.
                    var bkms = new List<int>();
                    foreach (LinkInfo li in bookmarks)
                    {
                        if (!bkms.Contains(li.ID))
                        {
                            bkms.Add(li.ID);
                            // write to xml
                            var bkmN = xml.DocumentElement.AppendChild(XmlHelper.Child(xml, "bookmark", ""));
                            _ = bkmN.Attributes.Append(XmlHelper.Attr(xml, "level", li.BookmarkLevel.ToString()));
                            _ = bkmN.Attributes.Append(XmlHelper.Attr(xml, "childs", li.BookmarkChilds.ToString()));
                            _ = bkmN.Attributes.Append(XmlHelper.Attr(xml, "Name", li.Name));
                            // Levels are compared by absolute value, so with bookmark_level 2 both
                            // level 2 and level -2 are checked, while -1 checks every bookmark.
                            // The sign of BookmarkChilds is read as the state: below zero fails an
                            // expanded check, above zero fails a collapsed check, and zero never
                            // fails. As expected_state is fixed for the run, line can only take
                            // one of the two mismatch texts.
                            if (Math.Abs(li.BookmarkLevel) == iLevel || iLevel == -1)
                            {
                                // only check in the expected level if not -1
                                if (li.BookmarkChilds < 0 && string.Equals("expanded", expectedState, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    if (!string.IsNullOrEmpty(saveResultOnSuccessTo))
                                    {
                                        _engine.SetVariable(saveResultOnSuccessTo, "false");
                                    }
                                    line = "not expanded";
                                }
                                else if (li.BookmarkChilds > 0 && string.Equals("collapsed", expectedState, StringComparison.InvariantCultureIgnoreCase))
                                {
                                    if (!string.IsNullOrEmpty(saveResultOnSuccessTo))
                                    {
                                        _engine.SetVariable(saveResultOnSuccessTo, "false");
                                    }
                                    line = "not collapsed";
                                }
                            }
                        }
                    }
                }
                else
                {
                    // Without require_bookmarks, a document with no bookmarks passes and keeps the
                    // success value "true".
                    if (requireBookmarks)
                    {
                        if (!string.IsNullOrEmpty(saveResultOnSuccessTo))
                        {
                            _engine.SetVariable(saveResultOnSuccessTo, "false");
                        }
                        line = "no bookmarks";
                    }
                }
            }
            // add finding to document
            if (!hideFindings)
            {
                // An empty line means the document passed, so nothing is reported.
                if (!string.IsNullOrEmpty(line))
                {
                    if (line.Equals("error loading file"))
                    {
                        _engine.Reporting.AddFindingPdf(action, pdf, null, false, "Could not load file");
                    }
                    else if (line.Equals("no bookmarks"))
                    {
                        _engine.Reporting.AddFindingPdf(action, pdf, null, false, "No bookmarks");
                    }
                    else
                    {
                        if (string.IsNullOrEmpty(reportText))
                        {
                            // For example, a level-2 bookmark with negative BookmarkChilds under
                            // expected_state expanded and bookmark_level "2" gives "Level 2 not
                            // expanded". With level -1 the text becomes "Bookmarks are not
                            // expanded".
                            string rep = "Level " + level + " " + (line.Equals("not expanded") ? "not expanded" : "not collapsed");
                            if (iLevel == -1)
                            {
                                rep = "Bookmarks are " + (line.Equals("not expanded") ? "not expanded" : "not collapsed");
                            }
                            _engine.Reporting.AddFindingPdf(action, pdf, "Incorrect bookmarks expansion state", false, rep);
                        }
                        else
                        {
                            _engine.Reporting.AddFindingPdf(action, pdf, null, false, reportText);
                        }
                    }
                }
            }

            // save file
            if (!string.IsNullOrEmpty(saveResultToVar))
            {
                // After a failed load the XML here holds only the root element.
                _engine.SetVariableWithIndirection(saveResultToVar, xml.OuterXml);
            }
            if (!string.IsNullOrEmpty(saveResultToFile))
            {
                try
                {
                    // A failing save is caught here and handed to HandleError along with the
                    // exception.
                    xml.Save(saveResultToFile);
                }
                catch (Exception er)
                {
                    _engine.HandleError(action, saveResultOnSuccessTo, saveResultOnError, !hideFindings, string.Empty, "Could not save file " + saveResultToFile, er);
                }
            }
        }
    }
}
