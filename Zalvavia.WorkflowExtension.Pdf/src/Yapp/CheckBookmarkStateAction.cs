/*
 * Checks whether the bookmarks of a PDF, at one level or at every level, are expanded or collapsed
 * as the workflow expects, and exports the bookmark tree as XML. After the parameters are read and
 * the ignore list is applied, expected_state must be "expanded" or "collapsed" in any letter case,
 * or the action stops with an error. The document is loaded in the Yapp compat mode, and when the
 * PDFium fallback applies, execution is handed to the base class. Each unique bookmark becomes a
 * bookmark element under root; a mismatch sets save_success_to to false and records its kind in
 * bookmarkState, and that state later selects a single finding. The XML goes to a variable and,
 * optionally, to a file.
 */
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System;
using System.Linq;
using System.Xml;

namespace Zalvavia.Workflow.Extension.Pdf.Yapp
{
    public class CheckBookmarkStateAction : Pdf.CheckBookmarkStateAction
    {
        protected override CompatMode _compatMode => CompatMode.Yapp;
        public CheckBookmarkStateAction(IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context, ILogger<CheckBookmarkStateAction> logger) : base(engine, backboneManager, context, logger)
        { }
        public override string Id => ActionIds.CheckBookmarkState.ToString();
        public override string Category => "PDF";

        #region execution

        public override void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            string strPDFFilePath = parameters.GetParameterResolvedEx("pdf");
            string strIgnoreFileList = parameters.GetParameter("ignore_file_list");
            // Both defaults are the text "false": a missing bookmark_level does not parse and
            // leaves intTocLevel at 0, and a missing expected_state fails the check below.
            string strTocLevel = parameters.GetParameter("bookmark_level", "false");
            string strEntryState = parameters.GetParameter("expected_state", "false");
            bool bShowIgnored = _engine.BoolFromString(parameters.GetParameter("show_ignored", "false"));
            bool requireBookmarks = _engine.BoolFromString(parameters.GetParameterResolved("require_bookmarks", false, "false"));
            bool bProcessAll = _engine.BoolFromString(parameters.GetParameterResolved("process_multi_actions", false, "false"));
            string caseSensitive = parameters.GetParameterResolved("case_sensitive");
            bool hideFindings = _engine.BoolFromString(parameters.GetParameterResolved("hide_findings", false, "false"));
            string attributeReportingVariable = parameters.GetParameterResolved("save_result_to_var", false).Trim();
            string attributeReportingFile = parameters.GetParameterResolved("save_result_to_file", false).Trim();
            string strSave_successTo = parameters.GetParameterResolved("save_success_to");
            string strSave_errorTo = parameters.GetParameterResolved("save_error_to");
            string sReportText = parameters.GetParameterResolved("report_text").Trim();
            bool includeEncrypted = _engine.IncludeEncryptedCompatible() ? _engine.BoolFromString(parameters.GetParameter("include_encrypted", "false")) : true;

            // The result variable is cleared before the ignore check, so an ignored or rejected
            // document leaves it empty instead of keeping an earlier value.
            if (!string.IsNullOrEmpty(attributeReportingVariable)) _engine.SetVariable(attributeReportingVariable, string.Empty);

            //ignore disabled files
            if (_context.IgnoreThisDocument(action, parameters.GetImplementationIndex(), true, strPDFFilePath, strIgnoreFileList, bShowIgnored, _logger, true)) return;

            //String to Int for submitted bookmark level
            bool bTocLevel = int.TryParse(strTocLevel, out int intTocLevel);

            //Check if submitted bookmark state is valid
            if (!string.Equals("expanded", strEntryState, StringComparison.InvariantCultureIgnoreCase) && !string.Equals("collapsed", strEntryState, StringComparison.InvariantCultureIgnoreCase))
            {
                _engine.HandleError(action, strSave_successTo, strSave_errorTo, !hideFindings, string.Empty, "Please specify the expected_state");
                return;
            }

            //Load file
            string bookmarkState = string.Empty;
            // Stays null when loading fails; the catch then records "error loading file" instead
            // of returning, so the reporting step below writes the finding.
            PDFiumCore.PdfDocument fullPDF = null;
            try
            {
                fullPDF = _context.LoadPdfFile(_compatMode, strPDFFilePath);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
                if (!Common.PdfFileNotFound(ex, strPDFFilePath))
                {
                    _engine.HandleError(action, strSave_successTo, strSave_errorTo, !hideFindings, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), strPDFFilePath);
                }
                if (!string.IsNullOrEmpty(strSave_errorTo)) _engine.SetVariable(strSave_errorTo, "Could not open document");
                if (!string.IsNullOrEmpty(strSave_successTo)) _engine.SetVariable(strSave_successTo, "false");
                bookmarkState = "error loading file";
            }

            if (_context.PdfiumFallbackApplicable(fullPDF, false))
            {
                fullPDF.Dispose();
                base.Execute(action, parameters);
                return;
            }

            // A using statement accepts a null document, which is how the load-failure path
            // reaches the reporting code; the null check below skips the bookmark work.
            using (fullPDF)
            {
                XmlDocument bookmarkStates = new XmlDocument();
                bookmarkStates.AppendChild(XmlHelper.Child(bookmarkStates, "root", string.Empty));

                if (fullPDF != null)
                {
                    var links = _context.YappGetBookmarks(strPDFFilePath, fullPDF, bProcessAll, caseSensitive,false,false, includeEncrypted,_logger);

                    // Success is set to true first, and any mismatch in the loop below flips it
                    // back to false.
                    if (!string.IsNullOrEmpty(strSave_successTo)) _engine.SetVariable(strSave_successTo, "true");

                    // The document itself is asked whether bookmarks exist, while the loop walks
                    // the list returned by YappGetBookmarks.
                    if (fullPDF.EnumerateBookmarks(false).Any())  // bookmarks found
                    {
                        var bookmarksAdded = new System.Collections.Generic.List<int>();
                        foreach (var currentBookmark in links)
                        {
                            // Entries whose ID was already seen are skipped, so each bookmark
                            // appears once in the XML and is judged once.
                            if (!bookmarksAdded.Contains(currentBookmark.ID))
                            {
                                bookmarksAdded.Add(currentBookmark.ID);
                                XmlNode xNode = bookmarkStates.DocumentElement.AppendChild(XmlHelper.Child(bookmarkStates, "bookmark", ""));
                                xNode.Attributes.Append(XmlHelper.Attr(bookmarkStates, "level", currentBookmark.BookmarkLevel.ToString()));
                                xNode.Attributes.Append(XmlHelper.Attr(bookmarkStates, "childs", currentBookmark.BookmarkChilds.ToString()));
                                xNode.Attributes.Append(XmlHelper.Attr(bookmarkStates, "Name", currentBookmark.Name));

                                // Levels are compared by absolute value, and a requested level of
                                // -1 matches every level. For bookmark_level "2", bookmarks at
                                // level 2 or -2 are judged; all others are only written to the
                                // XML.
                                if (Math.Abs(currentBookmark.BookmarkLevel) == intTocLevel || intTocLevel == -1)
                                {
                                    // The sign of BookmarkChilds is read as the state: a negative
                                    // count fails an "expanded" expectation, a positive count
                                    // fails "collapsed", and zero passes both. A later mismatch
                                    // overwrites bookmarkState, so only the last kind found is
                                    // reported.
                                    if (currentBookmark.BookmarkChilds < 0 && string.Equals("expanded", strEntryState, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        if (!string.IsNullOrEmpty(strSave_successTo)) _engine.SetVariable(strSave_successTo, "false");
                                        bookmarkState = "not expanded";
                                        continue;
                                    }
                                    if (currentBookmark.BookmarkChilds > 0 && string.Equals("collapsed", strEntryState, StringComparison.InvariantCultureIgnoreCase))
                                    {
                                        if (!string.IsNullOrEmpty(strSave_successTo)) _engine.SetVariable(strSave_successTo, "false");
                                        bookmarkState = "not collapsed";
                                        continue;
                                    }
                                }
                            }
                        }
                    }
                    else if (requireBookmarks)
                    {
                        // A document without bookmarks passes unless require_bookmarks is set.
                        if (!string.IsNullOrEmpty(strSave_successTo)) _engine.SetVariable(strSave_successTo, "false");
                        bookmarkState = "no bookmarks";
                    }
                }

                // write results in workflow instance object and write file if required
                if (!hideFindings && !string.IsNullOrEmpty(bookmarkState))
                {
                    // At most one finding is written per document; hide_findings suppresses it but
                    // not the variable and file output below.
                    if (bookmarkState.Equals("error loading file")) _engine.Reporting.AddFindingPdf(action, strPDFFilePath, null, false, "Could not load file");
                    else if (bookmarkState.Equals("no bookmarks")) _engine.Reporting.AddFindingPdf(action, strPDFFilePath, null, false, "No bookmarks");
                    else
                    {
                        if (string.IsNullOrEmpty(sReportText))
                        {
                            // Uses the raw bookmark_level text, so level "2" with a bookmark that
                            // is not expanded gives "Level 2 not expanded"; a level of -1 switches
                            // the text to "Bookmarks are not expanded".
                            string sBaseText = "Level " + strTocLevel + " " + (bookmarkState.Equals("not expanded") ? "not expanded" : "not collapsed");
                            if (intTocLevel == -1)
                            {
                                sBaseText = "Bookmarks are " + (bookmarkState.Equals("not expanded") ? "not expanded" : "not collapsed");
                            }
                            _engine.Reporting.AddFindingPdf(action, strPDFFilePath, "Incorrect bookmarks expansion state", false, sBaseText);
                        }
                        else _engine.Reporting.AddFindingPdf(action, strPDFFilePath, null, false, sReportText);
                    }
                }
                // The XML holds every unique bookmark, not only those at the requested level;
                // after a load failure it is just the empty root element.
                if (!string.IsNullOrEmpty(attributeReportingVariable)) _engine.SetVariableWithIndirection(attributeReportingVariable, bookmarkStates.OuterXml);
                if (!string.IsNullOrEmpty(attributeReportingFile))
                {
                    try
                    {
                        bookmarkStates.Save(attributeReportingFile);
                    }
                    catch (Exception ex)
                    {
                        // A failed save is reported through HandleError together with the
                        // exception, and the action ends.
                        _engine.HandleError(action, strSave_successTo, strSave_errorTo, !hideFindings, string.Empty, "Could not save file "+ attributeReportingFile, ex);
                        return;
                    }
                }
            }
        }
        #endregion
    }
}
