/*
 * Runs two PDF bookmark checks, one for whether bookmarks exist and one for their collapsed or
 * expanded state, and reports each result as a finding and as optional variables. Each check reads
 * its parameters and opens the file through LoadPDFDocument. A PDFEx handle is passed to the
 * pdfium extension, and any other handle is treated as a PDIDocument. For a PDIDocument,
 * GetBookmarks walks the outline tree through GetBookmarks2, ProcessBookmark and
 * ProcessBookmarkAction, building one LinkInfo per titled item and one more for each extra action.
 * The results are stored per path in the shared _listBookmarks cache, and both checks read that
 * cache rather than the local list. IsWebLinkOrEMail classifies target paths with a regex that can
 * be configured.
 */
using Common.Logging;
using Zalvavia.YAPP;
using ZALVAVIA.Automator.Globals;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml;

namespace ZALVAVIA.Automator
{
    public partial class WorkflowExtension_PDF
    {
        /// <summary>
        /// Flags a document that has no outline, or whose bookmarks are all non-internal, once it
        /// has more pages than page_threshold. The result goes to the variable named by
        /// save_result_to: "no bookmarks|&lt;pages&gt;", "only external bookmarks", a leading-"!"
        /// load message, or empty.
        /// </summary>
        [System.ComponentModel.Composition.Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{90D72EC9-7EB9-4E91-89CE-D7FED2AD36C7}",
            Category = "PDF",
            Subject = "Bookmarks",
            Check = "Bookmarks existence",
            Parameters = P_PDF + "," + P_IGNORE_FILE_LIST + ",page_threshold,bookmarks_min_count,show_ignored,include_encrypted,hide_findings,save_result_to,report_text",
            LicKey = "PDF")
        ]
        public void CheckBookmarkExistence(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // The index picks which implementation's parameter set applies. It is also passed to
            // HandleError and FindingPDF, so findings attach to that same implementation.
            int paramsIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> paramList = activity.Implementations[paramsIndex].ActionParameters;

            string p_doc = Extension.GetParamResolved(P_PDF, paramList, modParams);
            string p_ignoreList = Extension.GetParam(P_IGNORE_FILE_LIST, paramList, modParams);
            string p_pageThreshold = Extension.GetParamResolved("page_threshold", paramList, modParams);
            string p_bookmarksMinCount = Extension.GetParamResolved("bookmarks_min_count", paramList, modParams);
            // Boolean flags default to "false", so a missing parameter reads as false.
            bool p_showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", paramList, modParams, "false"));
            bool p_includeEncrypted = Misc.BoolFromString(Extension.GetParam("include_encrypted", paramList, modParams, "false"));
            bool p_hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", paramList, modParams, false, "false"));
            // Trimming makes a whitespace-only variable name count as empty at the IsNullOrEmpty
            // checks below.
            string p_saveResultTo = Extension.GetParamResolved("save_result_to", paramList, modParams).Trim();
            string p_reportText = Extension.GetParamResolved("report_text", paramList, modParams).Trim();
            bool p_processMultiAction = Misc.BoolFromString(Extension.GetParamResolved("process_multi_actions", paramList, modParams, false, "false"));
            string p_caseSensitivePath = Extension.GetParamResolved("case_sensitive", paramList, modParams);

            // The result is cleared before any early return, so ignored, non-PDF and test-run
            // documents leave an empty result instead of the variable's previous content.
            if (!string.IsNullOrEmpty(p_saveResultTo)) Extension.SetVariable(p_saveResultTo, "");

            // Only documents with more pages than the threshold are judged. A page_threshold of
            // "25" gives 25; a non-numeric or missing value keeps 10.
            int i_pageThreshold = 10;
            if (Misc.IsNumeric(p_pageThreshold)) i_pageThreshold = int.Parse(p_pageThreshold);

            int i_bookmarkMinCount = 1;
            if (Misc.IsNumeric(p_bookmarksMinCount)) i_bookmarkMinCount = int.Parse(p_bookmarksMinCount);

            // Returns before the file is opened when IgnoreThisDocument matches the path against
            // the ignore list. p_showIgnored is passed on to it.
            if (IgnoreThisDocument(activity, paramsIndex, p_doc, p_ignoreList, p_showIgnored))
            {
                return;
            }

            // The extension test ignores case, so "Report.PDF" passes.
            if (!p_doc.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
                return; // we handle PDF documents only
            }

            if (activity.IsTest)
            {
                return; // nothing to test since we don't write anything
            }

            List<LinkInfo> listBookmarks;

            bool docOpened = false;
            PDIDocument inputPDF = null;

            listBookmarks = new List<LinkInfo>();

            // LoadPDFDocument returns one of these: null, the string "file not found", a PDFEx, or
            // a document that the final branch casts to PDIDocument. docOpened comes back by ref
            // and decides whether Close runs at the end.
            object fileHandle = LoadPDFDocument(p_doc, modParams, ref docOpened, true);
  
            if (fileHandle == null)
            {
                // The error is reported, with findings switched off when hide_findings is set, and
                // the result variable gets a message starting with "!".
                Extension.HandleError(activity, paramsIndex, "", "", !p_hideFindings, I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened", new string[] { }), p_doc);
                if (!string.IsNullOrEmpty(p_saveResultTo)) Extension.SetVariable(p_saveResultTo, "!File could not be loaded.");
            }
            else if (fileHandle is string && (fileHandle as string).Equals("file not found"))
            {
                // A missing file only sets the result variable. No error or finding is raised
                // here.
                if (!string.IsNullOrEmpty(p_saveResultTo)) Extension.SetVariable(p_saveResultTo, "!File could not be loaded.");
            }
            else if (fileHandle is PDFEx)
            {
                // For a PDFEx handle the whole check is handed over with the same activity and
                // parameters. Nothing below runs, including the Close step.
                _pdfiumExtension.pdfium_CheckBookmarkExistence(activity, modParams);
            }
            else
            {
                inputPDF = (PDIDocument)fileHandle;

                // Bookmarks are collected only the first time this path string is seen. Later
                // checks on the same path reuse _listBookmarks[p_doc]. An encrypted file skipped
                // by GetBookmarks still gets a cached entry, and that entry is empty.
                if (!_listBookmarks.ContainsKey(p_doc))
                {
                    GetBookmarks(p_doc, inputPDF, LinkType.unknown, false, false, ref listBookmarks, p_processMultiAction, p_includeEncrypted, p_caseSensitivePath);
                    AddFileToCachedBookmarkList(p_doc);
                    foreach (LinkInfo li in listBookmarks)
                    {
                        UpdateCachedBookmarkList(p_doc, li);
                    }
                }
          
                if (inputPDF != null)
                {
                    // Example: with threshold 10, a 12-page file without an outline yields "no
                    // bookmarks|12" and a finding. A 10-page file is not flagged, because 10 > 10
                    // is false.
                    if (!inputPDF.HasOutline() && inputPDF.PageCount > i_pageThreshold)
                    {
                        if (!string.IsNullOrEmpty(p_saveResultTo))
                        {
                            Extension.SetVariable(p_saveResultTo, "no bookmarks|" + inputPDF.PageCount.ToString());
                        }

                        // Exactly one of these two lines fires. Without report_text the finding
                        // arguments are the path and page count; with it they are the path and
                        // that text.
                        if (!p_hideFindings && string.IsNullOrEmpty(p_reportText)) Extension.FindingPDF(activity, paramsIndex, p_doc, null, false, new string[] { p_doc, inputPDF.PageCount.ToString() });
                        if (!p_hideFindings && !string.IsNullOrEmpty(p_reportText)) Extension.FindingPDF(activity, paramsIndex, p_doc, null, false, new string[] { p_doc, p_reportText });
                    }
                    else if (inputPDF.HasOutline() && inputPDF.PageCount > i_pageThreshold)
                    {
                        // only external links found
                        bool foundInternalLink = false;
                        // Scans the cached list, because the local listBookmarks stays empty when
                        // the cache was already filled. IsInternalLink is set in
                        // ProcessBookmarkAction for GoTo actions and for actions with no kind
                        // name.
                        foreach (LinkInfo li in _listBookmarks[p_doc])
                        {
                            if (li.IsInternalLink)
                            {
                                foundInternalLink = true;
                                break;
                            }
                        }

                        // An empty cached list also reaches here, for example an outline with no
                        // titled items or a skipped encrypted file, so it is reported as "only
                        // external bookmarks".
                        if (!foundInternalLink)
                        {
                            if (!string.IsNullOrEmpty(p_saveResultTo))
                            {
                                Extension.SetVariable(p_saveResultTo, "only external bookmarks");
                            }

                            if (!p_hideFindings && string.IsNullOrEmpty(p_reportText)) Extension.FindingPDF(activity, paramsIndex, p_doc, "Bookmarks exist, but all of them are external ones", true, new string[] { p_doc, inputPDF.PageCount.ToString() });
                            if (!p_hideFindings && !string.IsNullOrEmpty(p_reportText)) Extension.FindingPDF(activity, paramsIndex, p_doc, null, false, new string[] { p_doc, p_reportText });
                        }
                    }
                }

                try
                {
                    // Close runs only when docOpened says the load opened the file here, and any
                    // exception from Close is swallowed.
                    if (docOpened) inputPDF.Close();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Compares each bookmark at bookmark_level against expected_state, using the sign of the
        /// PDF /Count value. It also builds an XML list of the unique bookmarks, which can go to a
        /// variable and/or a file. The variable named by save_success_to ends as "true" or "false".
        /// </summary>
        [System.ComponentModel.Composition.Export("MethodExport")]
        [WorkflowExtensionExport(
            Id = "{017973FA-A0DB-4B29-94BB-AFC8E24F70FE}",
            Category = "PDF",
            Subject = "Bookmarks",
            Check = "Bookmarks collapsed/expanded",
            Parameters = P_PDF + "," + P_IGNORE_FILE_LIST + ",expected_state,bookmark_level,show_ignored,include_encrypted,hide_findings,save_result_to_var,save_result_to_file,report_text,save_success_to,save_error_to,require_bookmarks",
            LicKey = "PDF")
        ]
        public void CheckBookmarkState(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {

            int paramsIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> paramList = activity.Implementations[paramsIndex].ActionParameters;

            string p_doc = Extension.GetParamResolved(P_PDF, paramList, modParams);
            string p_ignoreList = Extension.GetParam(P_IGNORE_FILE_LIST, paramList, modParams);
            // The "false" defaults mean a missing expected_state fails the check below, and a
            // missing bookmark_level is non-numeric, so it stays 0.
            string p_bookmarkLevel = Extension.GetParam("bookmark_level", paramList, modParams, "false");
            string p_expectedState = Extension.GetParam("expected_state", paramList, modParams, "false");
            bool p_showIgnored = Misc.BoolFromString(Extension.GetParam("show_ignored", paramList, modParams, "false"));
            bool p_includeEncrypted = Misc.BoolFromString(Extension.GetParam("include_encrypted", paramList, modParams, "false"));
            bool p_hideFindings = Misc.BoolFromString(Extension.GetParamResolved("hide_findings", paramList, modParams, false, "false"));
            string p_saveResultToVar = Extension.GetParamResolved("save_result_to_var", paramList, modParams).Trim();
            string p_saveResultToFile = Extension.GetParamResolved("save_result_to_file", paramList, modParams).Trim();
            string p_saveSuccessTo = Extension.GetParamResolved("save_success_to", paramList, modParams).Trim();
            string p_saveErrorTo = Extension.GetParamResolved("save_error_to", paramList, modParams).Trim();
            string p_reportText = Extension.GetParamResolved("report_text", paramList, modParams).Trim();
            bool p_requireBookmarks = Misc.BoolFromString(Extension.GetParamResolved("require_bookmarks", paramList, modParams, false, "false"));
            bool p_processMultiAction = Misc.BoolFromString(Extension.GetParamResolved("process_multi_actions", paramList, modParams, false, "false"));
            string p_caseSensitivePath = Extension.GetParamResolved("case_sensitive", paramList, modParams);

            if (!string.IsNullOrEmpty(p_saveResultToVar)) Extension.SetVariable(p_saveResultToVar, "");

            // Level 0 matches nothing produced by the outline walk, whose top-level items are
            // level 1. -1 selects every level (see the comparison inside the loop).
            int i_bookmarkLevel = 0;
            if (Misc.IsNumeric(p_bookmarkLevel)) i_bookmarkLevel = int.Parse(p_bookmarkLevel);

            // Rejects any expected_state other than "expanded" or "collapsed", ignoring case. This
            // happens before the ignore list is read or the file is opened.
            if (!p_expectedState.Equals("expanded", StringComparison.InvariantCultureIgnoreCase) && !p_expectedState.Equals("collapsed", StringComparison.InvariantCultureIgnoreCase))
            {
                Extension.HandleError(activity, paramsIndex, p_saveSuccessTo, p_saveErrorTo, !p_hideFindings, "Please specify the expected_state", null);
                return;
            }

            if (IgnoreThisDocument(activity, paramsIndex, p_doc, p_ignoreList, p_showIgnored))
            {
                return;
            }

            if (!p_doc.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
                return; // we handle PDF documents only
            }

            if (activity.IsTest)
            {
                return; // nothing to test since we don't write anything
            }

            List<LinkInfo> listBookmarks;

            bool docOpened = false;
            PDIDocument inputPDF = null;

            listBookmarks = new List<LinkInfo>();

            // Same four handle shapes as in CheckBookmarkExistence. Here a null handle passes
            // p_saveSuccessTo to HandleError and sets the error variable separately.
            object fileHandle = LoadPDFDocument(p_doc, modParams, ref docOpened, true);

            if (fileHandle == null)
            {
                Extension.HandleError(activity, paramsIndex, p_saveSuccessTo, "", !p_hideFindings, I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened", new string[] { }), p_doc);
                if (!string.IsNullOrEmpty(p_saveErrorTo)) Extension.SetVariable(p_saveErrorTo, "Could not open document");
            }
            else if (fileHandle is string && (fileHandle as string).Equals("file not found"))
            {
                if (!string.IsNullOrEmpty(p_saveErrorTo)) Extension.SetVariable(p_saveErrorTo, "Could not open document");
            }
            else if (fileHandle is PDFEx)
            {
                // For a PDFEx handle the pdfium extension runs the check instead, and nothing
                // below runs.
                _pdfiumExtension.pdfium_CheckBookmarkState(activity, modParams);
            }
            else
            {
                inputPDF = (PDIDocument)fileHandle;

                // Shares the per-path cache with CheckBookmarkExistence, so whichever check runs
                // first on a path fills it.
                if (!_listBookmarks.ContainsKey(p_doc))
                {
                    GetBookmarks(p_doc, inputPDF, LinkType.unknown, false, false, ref listBookmarks, p_processMultiAction, p_includeEncrypted, p_caseSensitivePath);
                    AddFileToCachedBookmarkList(p_doc);
                    foreach (LinkInfo li in listBookmarks)
                    {
                        UpdateCachedBookmarkList(p_doc, li);
                    }
                }

                // Success starts as "true" and is only ever flipped to "false" below: by a failing
                // bookmark, missing required bookmarks, or no document.
                if (!string.IsNullOrEmpty(p_saveSuccessTo)) Extension.SetVariable(p_saveSuccessTo, "true");
                XmlDocument xmlResult = new XmlDocument();
                // The XML has a <root> element with one <bookmark> child per unique ID, each
                // carrying level, childs and Name attributes. It is built whether or not findings
                // are shown.
                xmlResult.AppendChild(XmlHelper.Child(xmlResult, "root", ""));

                string sResult = "";
                if (inputPDF != null)
                {
                    if (inputPDF.HasOutline())
                    {
                        // collect unique bookmarks
                        List<int> objNums = new List<int>();
                        // Deduplicates by ID because the extra actions of one bookmark are added
                        // as separate entries that share its ID. Only the first entry per ID is
                        // written and tested.
                        foreach (LinkInfo li in _listBookmarks[p_doc])
                        {
                            if (objNums.Contains(li.ID)) continue;
                            objNums.Add(li.ID);

                            XmlNode nBookmark = xmlResult.DocumentElement.AppendChild(XmlHelper.Child(xmlResult, "bookmark", ""));
                            nBookmark.Attributes.Append(XmlHelper.Attr(xmlResult, "level", li.BookmarkLevel.ToString()));
                            nBookmark.Attributes.Append(XmlHelper.Attr(xmlResult, "childs", li.BookmarkChilds.ToString()));
                            nBookmark.Attributes.Append(XmlHelper.Attr(xmlResult, "Name", li.Name));

                            // BookmarkChilds holds the PDF /Count value: negative means the item
                            // is closed, positive means open, and 0 means a leaf that never fails.
                            // Example: level 2 is requested, expected "expanded", and a level-2
                            // item has /Count -3, so the result is "not expanded".
                            if (Math.Abs(li.BookmarkLevel) == i_bookmarkLevel || i_bookmarkLevel == -1)
                            {
                                if (li.BookmarkChilds < 0 && p_expectedState.Equals("expanded", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    if (!string.IsNullOrEmpty(p_saveSuccessTo)) Extension.SetVariable(p_saveSuccessTo, "false");
                                    // expected_state is fixed for the run, so only one failure
                                    // text can occur. sResult just records that at least one
                                    // bookmark failed.
                                    sResult = "not expanded";
                                }
                                else if (li.BookmarkChilds > 0 && p_expectedState.Equals("collapsed", StringComparison.InvariantCultureIgnoreCase))
                                {
                                    if (!string.IsNullOrEmpty(p_saveSuccessTo)) Extension.SetVariable(p_saveSuccessTo, "false");
                                    sResult = "not collapsed";
                                }
                            }
                        }
                    }
                    else
                    {
                        // A document without an outline passes with an empty <root> unless
                        // require_bookmarks is set.
                        if (p_requireBookmarks)
                        {
                            if (!string.IsNullOrEmpty(p_saveSuccessTo)) Extension.SetVariable(p_saveSuccessTo, "false");
                            sResult = "no bookmarks";
                        }
                    }
                }
                else
                {
                    // Reached when no document is at hand after the cast. It records a load
                    // failure.
                    if (!string.IsNullOrEmpty(p_saveSuccessTo)) Extension.SetVariable(p_saveSuccessTo, "false");
                    sResult = "error loading file";
                }

                if (!p_hideFindings && !string.IsNullOrEmpty(sResult))
                {
                    if (sResult.Equals("error loading file"))
                    {
                        Extension.FindingPDF(activity, paramsIndex, p_doc, null, false, new string[] { "Could not load file" });
                    }
                    else if (sResult.Equals("no bookmarks"))
                    {
                        Extension.FindingPDF(activity, paramsIndex, p_doc, null, false, new string[] { "No bookmarks" });
                    }
                    else if (string.IsNullOrEmpty(p_reportText))
                    {
                        // Uses the raw parameter text. Example: bookmark_level "2" with "not
                        // expanded" gives "Level 2 not expanded"; with -1 it gives "Bookmarks are
                        // not collapsed".
                        string sWhat = "Level " + p_bookmarkLevel + " " + (sResult.Equals("not expanded") ? "not expanded" : "not collapsed");
                        if (i_bookmarkLevel == -1)
                        {
                            sWhat = "Bookmarks are " + (sResult.Equals("not expanded") ? "not expanded" : "not collapsed");
                        }
                        Extension.FindingPDF(activity, paramsIndex, p_doc, "Incorrect bookmarks expansion state", false, new string[] { sWhat });
                    }
                    else
                    {
                        Extension.FindingPDF(activity, paramsIndex, p_doc, null, false, new string[] { p_reportText });
                    }
                }

                if (!string.IsNullOrEmpty(p_saveResultToVar))
                { 
                    // Two levels of variables: the named variable receives the name of a second
                    // variable, its own name plus "_", and that second variable holds the XML.
                    // Example: "res" is set to "res_", and "res_" holds "<root>…</root>".
                    Extension.SetVariable(p_saveResultToVar, p_saveResultToVar + "_");
                    Extension.SetVariable(p_saveResultToVar + "_", xmlResult.OuterXml);
                }
                if (!string.IsNullOrEmpty(p_saveResultToFile))
                {
                    try
                    {
                        // A save failure is reported through HandleError with the exception. It
                        // does not stop the document from being closed afterwards.
                        xmlResult.Save(p_saveResultToFile);
                    }
                    catch (Exception ex)
                    {
                        Extension.HandleError(activity, paramsIndex, p_saveSuccessTo, p_saveErrorTo, !p_hideFindings, "Could not save file " + p_saveResultToFile, ex);
                    }
                }

                try
                {
                    if (docOpened)
                        inputPDF.Close();
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Starts the outline walk from the catalog's Outlines dictionary and appends the found
        /// entries to listBookmarks. It returns with no entries for an encrypted file unless
        /// includeEncrypted is set; the encryption is logged either way.
        /// </summary>
        private void GetBookmarks(string strFile, PDIDocument inputPDF, LinkType typesToLookFor, bool totalsOnly, bool deepTreeScan, ref List<LinkInfo> listBookmarks, bool processMultiAction, bool includeEncrypted, string caseSensitive)
        {

            if (inputPDF.Encrypted)
            {
                Logger.Info((h) => h("GetBookmarks(): Document is encrypted:{0}", strFile));
                if (!includeEncrypted) return;
            }

            // A document without an outline gives a null object here and therefore adds no
            // entries.
            PDObject objOutline = inputPDF.Navigator.GetObject("/Catalog/Outlines");
            if (!objOutline.IsNull())
            {
                if (!objOutline.IsNull())
                {
                    string bookmarkTitle = "";
                    // The ID counter starts at 0 and is passed by ref through the whole recursion.
                    // Titled items are therefore numbered 1, 2, 3… in depth-first order across the
                    // tree.
                    int iId = 0;
                    GetBookmarks2(strFile, inputPDF, objOutline, typesToLookFor, totalsOnly, deepTreeScan, bookmarkTitle, ref listBookmarks, 0, processMultiAction, ref iId, caseSensitive);
                }
            }
        }

        /// <summary>
        /// Visits one outline dictionary, then its children in /Next order. Level 0 is the outline
        /// root itself, which gets no entry, so its children are level 1, theirs level 2, and so
        /// on.
        /// </summary>
        private void GetBookmarks2(string strFile, PDIDocument inputPDF, PDObject item, LinkType typesToLookFor, bool totalsOnly, bool deepTreeScan, string fullTitle, ref List<LinkInfo> listBookmarks, int bookmarkLevel, bool processMultiAction, ref int id, string caseSensitive)
        {
            // Anything other than a dictionary ends this branch of the walk.
            if (!item.IsDict()) return;

            PDObject objTitle = item.GetDict().Lookup("Title");
            if (bookmarkLevel != 0)
            {
                // Only items with a string Title are counted and recorded. Untitled items are
                // still descended into.
                if (objTitle.IsString())
                {
                    string strTitle = "";
                    try
                    {
                        // A title that fails to decode falls back to an empty string.
                        strTitle = objTitle.GetUnicodeString();
                    }
                    catch
                    {
                    }
                    if (strTitle == null) strTitle = "";
                    // Builds a slash-joined path. Example: parent "Chapter 1" plus child "Intro"
                    // gives "Chapter 1/Intro". fullTitle is a by-value parameter, so sibling items
                    // never see each other's additions.
                    fullTitle = fullTitle + (string.IsNullOrEmpty(fullTitle) ? "" : "/") + strTitle;

                    // The per-file total counts every titled item, even when totalsOnly suppresses
                    // the detailed entries.
                    UpdateLinkTotals(strFile, 1, 0);

                    // The ID is incremented before processing, so the first titled item gets ID 1.
                    id++;

                    if (!totalsOnly)
                    {
                        try
                        {
                            PDObject objCount = item.GetDict().Lookup("Count");
                            // A /Count that is not an integer is passed as 0. If processing
                            // throws, the bookmark is processed again with level and count set to
                            // 0.
                            ProcessBookmark(strFile, inputPDF, item, fullTitle, typesToLookFor, deepTreeScan, ref listBookmarks, bookmarkLevel, objCount.IsInt() ? objCount.GetInt() : 0, id, processMultiAction, caseSensitive);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error("Error processing boookmark in " + strFile, ex);
                            ProcessBookmark(strFile, inputPDF, item, fullTitle, typesToLookFor, deepTreeScan, ref listBookmarks, 0, 0, id, processMultiAction, caseSensitive);
                        }
                    }
                }
            }

            // LookupNF keeps First and Last as references, so their object number and generation
            // can identify siblings. Both must be present for the children to be walked.
            PDObject objFirst = item.GetDict().LookupNF("First");
            PDObject objLast = item.GetDict().LookupNF("Last");
            bookmarkLevel++;
            if (!objFirst.IsNull() && !objLast.IsNull())
            {
                PDObject t = objFirst;
                // Walks the sibling chain. It stops at a non-reference, a non-dictionary object,
                // the Last item, or a Next that points back to an item already stamped.
                while (t.IsRef())
                {
                    PDObject r = inputPDF.Navigator.GetObject(t.GetRef().Num, t.GetRef().Gen);
                    if (!r.IsDict())
                    {
                        break;
                    }

                    GetBookmarks2(strFile, inputPDF, r, typesToLookFor, totalsOnly, deepTreeScan, fullTitle, ref listBookmarks, bookmarkLevel, processMultiAction, ref id, caseSensitive);

                    try
                    {
                        // Stamps the sibling's object number on whichever entry was added last.
                        // This is the stamp the loop test below compares against. An empty list
                        // throws here, and the exception is ignored.
                        listBookmarks.Last().ObjectNumber = t.GetRef().Num; // cache the object key for the following check
                    }
                    catch
                    {
                    }

                    // The end of the chain is recognised by matching both the object number and
                    // the generation of Last.
                    if (t.GetRef().Num == objLast.GetRef().Num && t.GetRef().Gen == objLast.GetRef().Gen)
                    {
                        break;
                    }

                    t = r.GetDict().LookupNF("Next");

                    // Loop guard: if any recorded entry already carries Next's object number, the
                    // walk stops. Example: siblings 12 → 15 → 12 stop after the second visit to
                    // 15.
                    if ((object)t != null && t.IsRef())
                    {
                        bool breakwhile = false;
                        foreach (LinkInfo li in listBookmarks)
                        {
                            if (li.ObjectNumber.Equals(t.GetRef().Num))
                            {
                                breakwhile = true;
                                break;
                            }
                        }
                        if (breakwhile)
                        {
                            break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Looks up the item's ActionEx and raw A objects and hands both on. ActionEx supplies the
        /// fields read by path; the raw action supplies its text for the substring tests.
        /// </summary>
        private void ProcessBookmark(string file, PDIDocument inputPDF, PDObject link, string strTitle, LinkType typesToLookFor, bool deepTreeScan, ref List<LinkInfo> listBookmarks, int bookmarkLevel, int count, int id, bool processMultiAction, string caseSensitive)
        {
            PDObject obj1 = inputPDF.Navigator.GetObject("/ActionEx", link);
            PDObject obj2 = inputPDF.Navigator.GetObject("/A", link);
            ProcessBookmarkAction(file, inputPDF, obj1, obj2, strTitle, typesToLookFor, deepTreeScan, ref listBookmarks, bookmarkLevel, count, id, processMultiAction, caseSensitive);
        }

        /// <summary>
        /// Classifies one bookmark action into a LinkInfo by setting LinkType flags, Target,
        /// DestPage and DestRaw, and appends it to listBookmarks. With processMultiAction set, it
        /// recurses for each element of /Next, giving each the same title, level, count and ID.
        /// </summary>
        private void ProcessBookmarkAction(string file, PDIDocument inputPDF, PDObject objActionEx, PDObject objActionRaw, string strTitle, LinkType typesToLookFor, bool deepTreeScan, ref List<LinkInfo> listBookmarks, int bookmarkLevel, int count, int id, bool processMultiAction, string caseSensitive)
        {
            PDObject objDestfile = inputPDF.Navigator.GetObject("/Destfile", objActionEx);
            PDObject objActionkind = inputPDF.Navigator.GetObject("/Actionkind", objActionEx);
            PDObject objURI = inputPDF.Navigator.GetObject("/URI", objActionEx);
            PDObject objDestination = inputPDF.Navigator.GetObject("/Destination", objActionEx);
            PDObject objDestname = inputPDF.Navigator.GetObject("/Destname", objActionEx);
            PDObject objDestpage = inputPDF.Navigator.GetObject("/Destpage", objActionEx);
            PDObject objDestfileRaw = inputPDF.Navigator.GetObject("/DestfileRaw", objActionEx);

            string fullTargetPath = "";

            // Counts as an internal destination when Destination is a 5-element array whose fifth
            // element is null or a number ≤ 0. A GoToR with a named destination, or any Launch
            // action, counts as internal too.
            bool isinternal_dest = (objDestination.IsArray(5));

            if (isinternal_dest)
            {
                PDObject obj_target_pageno = objDestination.GetArray().Get(4);
                isinternal_dest = obj_target_pageno.IsNull() || (obj_target_pageno.IsNum() && obj_target_pageno.GetNum() <= 0);
            }

            isinternal_dest = isinternal_dest || ((objDestname.IsName() || objDestname.IsString()) && objActionkind.GetName().Equals("GoToR"));

            if (!objActionkind.IsNull()) isinternal_dest = isinternal_dest || objActionkind.GetName().Equals("Launch");

            // The entry starts as notset. Flags are then OR-ed in as the action is classified.
            LinkInfo thislink = new LinkInfo(0, "", LinkType.notset, 0, "", "", false, "", "", "", "");
            thislink.BookmarkLevel = bookmarkLevel;
            thislink.BookmarkChilds = count;

            // noinheritzoom is a volatile flag that many branches below clear by XOR after testing
            // it. It stays only on GoTo and GoToR/Launch entries that complete normally.
            if (!isinternal_dest)
                thislink.LinkType |= LinkType.noinheritzoom;

            try
            {
                // DestRaw first comes from DestfileRaw. If it is still empty near the end, it
                // falls back to TargetFile and then Target.
                thislink.DestRaw = objDestfileRaw.GetUnicodeString();
            }
            catch
            {
            }

            if (!objActionkind.IsNull())
            {
                // check for multiple actions
                try
                {
                    // Detects extra actions from the raw text. "/Next" marks a multi-action unless
                    // the spaces-removed text contains "/Next[]", so "/Next [ ]" is not counted.
                    // "/NewWindow true" must match with exactly one space.
                    string sRaw = objActionRaw.ToString();
                    if (sRaw.Contains("/Next"))
                    {
                        string sNormalized = sRaw.Replace(" ", "");
                        if (!sNormalized.Contains("/Next[]"))
                        {
                            thislink.LinkType |= LinkType.multiaction;
                        }
                    }

                    if (sRaw.Contains("/NewWindow true"))
                    {
                        thislink.LinkType |= LinkType.newwindow;
                    }
                }
                catch
                {
                }

                // test for inactive action
                try
                {
                    thislink.Action = objActionkind.GetName();
                }
                catch
                {

                }

                // An action kind without a usable ActionEx is marked inactive, and no target
                // analysis is done.
                if (objActionEx.IsNone())
                {
                    thislink.LinkType |= LinkType.inactive;
                }
                else
                {
                    // A Destfile string becomes both Target and TargetFile. A rooted path is used
                    // as it is; a relative one is resolved against the folder of the PDF being
                    // checked.
                    if (objDestfile.IsString())
                    {
                        thislink.Target = objDestfile.GetUnicodeString();
                        if (thislink.Target == null) thislink.Target = "";
                        thislink.TargetFile = thislink.Target;
                        try
                        {
                            if (Path.IsPathRooted(thislink.Target))
                            {
                                thislink.LinkType |= LinkType.rooted;
                                fullTargetPath = thislink.Target;
                            }
                            else
                            {
                                fullTargetPath = Extension.BuildFullPath(new FileInfo(file).DirectoryName, thislink.Target, false);
                            }
                        }
                        catch
                        {
                            // If path handling throws, the entry is added as unknown with rooted
                            // and noinheritzoom cleared, and the method returns. The naming, ID
                            // and multi-action steps below are skipped.
                            if ((thislink.LinkType & LinkType.rooted) == LinkType.rooted)
                                thislink.LinkType = thislink.LinkType ^ LinkType.rooted;

                            thislink.LinkType |= LinkType.unknown;
                            // Remove volatile status

                            if ((thislink.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom)
                                thislink.LinkType = thislink.LinkType ^ LinkType.noinheritzoom;
                            listBookmarks.Add(thislink);
                            return;
                        }
                    }
                   
                    switch (objActionkind.GetName())
                    {
                        // GoTo records the target page from Destpage when it reads as an integer.
                        // Its Target is set after the switch.
                        case "GoTo":
                            // ACCORDING TO THE PDF REFERENCE: (Portable Document Format Reference Manual, pg. 43)
                            // "A bookmark’s destination may be a location in the current document or an embedded file, 
                            //  it must be specified with a GoTo or GoToR action, respectively.” 
                            thislink.LinkType |= LinkType.idoc;

                            try
                            {
                                thislink.DestPage = objDestpage.GetInt();
                            }
                            catch
                            {
                            }

                            break;
                        // External file targets are marked broken when the file is missing and the
                        // path is not a web or mail address. A path that exists can still be
                        // marked broken when the case-sensitive comparison fails, and corrupt when
                        // the target PDF does not pass IsCorruptedPDF.
                        case "GoToR":
                        case "Launch":
                            try
                            {
                                thislink.DestPage = objDestpage.GetInt();
                            }
                            catch
                            {
                            }

                            // Check for broken link
                            if (!Extension.FileExists(fullTargetPath))
                            {
                                if (!IsWebLinkOrEMail(fullTargetPath))
                                    thislink.LinkType |= LinkType.broken;                         
                            }
                            else
                            {
                                if (!string.IsNullOrEmpty(caseSensitive) && !Globals.IO.ComparePathCaseSensitive(fullTargetPath, caseSensitive)) // check file exists using specified case
                                {
                                    thislink.LinkType |= LinkType.broken;
                                }

                                // Check for corrupt target
                                if (IsCorruptedPDF(fullTargetPath, true))
                                    thislink.LinkType |= LinkType.corrupt;
                            }

                            // Correctly classify other types relative to the current embedding document
                            
                            if(Extension.IsFileInContextFolder(fullTargetPath,Extension.GetVariable<string>("r_sequence_path_backslash", "???"),false))
                            {
                                // Placement tests run in order: inside the sequence folder gives
                                // iseq, else inside the app folder gives iapp, else inside the app
                                // folder's parent gives xapp, else web/mail gives extwww, else
                                // extother. Unset variables fall back to "???".
                                thislink.LinkType |= LinkType.iseq;
                            }
                            else if(Extension.IsFileInContextFolder(fullTargetPath,Extension.GetVariable<string>("r_app_path", "???"),false))
                            {
                                thislink.LinkType |= LinkType.iapp;
                            }
                            else
                            {
                                string appParentPath = Extension.GetVariable<string>("r_app_path", "???");
                                try
                                {
                                    // The trailing backslash is stripped so that GetParent returns
                                    // the real parent. Example: "C:\Apps\Main\" becomes
                                    // "C:\Apps\Main", whose parent is "C:\Apps". If GetParent
                                    // fails, the value is left as it is.
                                    if (appParentPath.EndsWith("\\")) appParentPath = appParentPath.Substring(0, appParentPath.Length - 1);
                                    appParentPath = Directory.GetParent(appParentPath).ToString();
                                }
                                catch
                                {
                                }

                                if (Extension.IsFileInContextFolder(fullTargetPath, appParentPath, false))
                                {
                                    thislink.LinkType |= LinkType.xapp;
                                }
                                else if (IsWebLinkOrEMail(fullTargetPath))
                                {
                                    thislink.LinkType |= LinkType.extwww;
                                }
                                else if (fullTargetPath!=null)
                                {
                                    // Otherwise, the link is external and out of our libraries
                                    thislink.LinkType |= LinkType.extother;
                                }
                            }


                            break;
                        // URI and Movie actions are always flagged extwww, plus rooted when the
                        // URI text looks like a rooted path. noinheritzoom is cleared in both
                        // outcomes.
                        case "URI":
                        case "Movie":
                            // according to the PDF reference: (Portable Document Format Reference Manual, pg. 351)
                            // "This action causes a uniform resource identifier to be resolved” 
                            // This is always an external operation

                            thislink.Target = objURI.GetUnicodeString();
                            try
                            {
                                if (thislink.Target != null) {
                                    try {
                                        if (Path.IsPathRooted(thislink.Target)) thislink.LinkType |= LinkType.rooted;
                                    } catch {}
                                }
                                thislink.LinkType |= LinkType.extwww;
                                if ((thislink.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom)
                                    thislink.LinkType = thislink.LinkType ^ LinkType.noinheritzoom;
                            }
                            catch
                            {
                                thislink.LinkType |= LinkType.unknown;
                                // Remove volatile status
                                if ((thislink.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom)
                                    thislink.LinkType = thislink.LinkType ^ LinkType.noinheritzoom;
                            }
                            break;
                        case "GoTo3DView":
                        case "Sound":
                            // Media actions keep the raw action text both as Action and as JSCode.
                            thislink.Action = objActionRaw.ToString();
                            thislink.JSCode = objActionRaw.ToString();
                            thislink.LinkType |= LinkType.media;
                            // Remove volatile status
                            if ((thislink.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom)
                                thislink.LinkType = thislink.LinkType ^ LinkType.noinheritzoom;
                            break;
                        case "JavaScript":
                            // The raw action text is stored as the JavaScript code, and the entry
                            // is classed unknown.
                            string code = objActionRaw.ToString();
                            thislink.Action = "JavaScript";
                            thislink.JSCode = code;
                            thislink.LinkType |= LinkType.unknown;
                            // Remove volatile status
                            if ((thislink.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom)
                                thislink.LinkType = thislink.LinkType ^ LinkType.noinheritzoom;
                            break;
                        default:
                            // Unrecognised action kinds keep the raw action text as Action and are
                            // classed unknown.
                            if (objActionRaw != null && !objActionRaw.IsNull())
                                thislink.Action = objActionRaw.ToString();
                            thislink.LinkType |= LinkType.unknown;
                            // Remove volatile status
                            if ((thislink.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom)
                                thislink.LinkType = thislink.LinkType ^ LinkType.noinheritzoom;
                            break;
                    }
                }
            }
            else
            {
                // With no action kind, the raw action text is tested by substring, in order:
                // JavaScript, then Sound, then GoTo3DView, then any other non-empty text except
                // "null". Text containing both "JavaScript" and "Sound" counts as JavaScript.
                bool isconditional = false;
                try
                {
                    string sRaw = objActionRaw.ToString();
                    if (sRaw.Contains("JavaScript"))
                    {
                        thislink.Action = "JavaScript";
                        isconditional = true;
                        thislink.JSCode = sRaw;
                        thislink.LinkType |= LinkType.unknown;
                        if ((thislink.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom)
                            thislink.LinkType = thislink.LinkType ^ LinkType.noinheritzoom;
                    }
                    else if (sRaw.Contains("Sound"))
                    {
                        isconditional = true;
                        thislink.Action = sRaw;
                        thislink.LinkType |= LinkType.media;
                        if ((thislink.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom)
                            thislink.LinkType = thislink.LinkType ^ LinkType.noinheritzoom;
                    }
                    else if (sRaw.Contains("GoTo3DView"))
                    {
                        isconditional = true;
                        thislink.Action = sRaw;
                        thislink.LinkType |= LinkType.media;
                        if ((thislink.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom)
                            thislink.LinkType = thislink.LinkType ^ LinkType.noinheritzoom;
                    }
                    else if (!string.IsNullOrEmpty(sRaw) && !sRaw.Equals("null")) {
                        isconditional = true;
                        thislink.Action = sRaw;
                        thislink.LinkType |= LinkType.unknown;
                        if ((thislink.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom)
                            thislink.LinkType = thislink.LinkType ^ LinkType.noinheritzoom;
                    }
                }
                catch
                {
                }

                // With no recognisable raw action text, the entry is marked inactive.
                if (!isconditional)
                {
                    thislink.LinkType |= LinkType.inactive;
                    // Remove volatile status
                    if ((thislink.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom)
                        thislink.LinkType = thislink.LinkType ^ LinkType.noinheritzoom;
                }
            }

            if (!objActionkind.IsNull())
            {
                // A GoTo whose Destpage is an integer gets the target "(internal)". Otherwise it
                // is "(broken)" and flagged broken.
                if (objActionkind.GetCmd().Equals("GoTo"))
                {
                    objDestfile = inputPDF.Navigator.GetObject("/Destpage", objActionEx);
                    if (objDestfile.IsInt())
                    {
                        thislink.Target = "(internal)";
                    }
                    else
                    {
                        thislink.Target = "(broken)";
                        thislink.LinkType |= LinkType.broken;
                    }
                }
            }

            // The name is the slash-joined title path built by GetBookmarks2.
            thislink.Name = strTitle;

            try
            {
                if (string.IsNullOrEmpty(thislink.DestRaw))
                    thislink.DestRaw = thislink.TargetFile;
            }
            catch
            {
            }

            try
            {
                if (string.IsNullOrEmpty(thislink.DestRaw))
                    thislink.DestRaw = thislink.Target;
            }
            catch
            {
            }

            // Marks entries whose action kind yields no name, or is GoTo, as internal.
            // CheckBookmarkExistence treats a document as having only external bookmarks when no
            // cached entry has this set.
            if (objActionkind==null||objActionkind.GetName()==null||objActionkind.GetName().Equals("GoTo"))
                thislink.IsInternalLink = true;

            if (objDestname != null && (objDestname.IsName() || objDestname.IsString()))
                thislink.DestName = objDestname.ToString();

            thislink.FullTargetPath = fullTargetPath;

            // Every action of one bookmark carries the same ID. CheckBookmarkState uses this to
            // deduplicate.
            thislink.ID = id;

            listBookmarks.Add(thislink);

            PDObject objNext = inputPDF.Navigator.GetObject("/Next", objActionEx);
            // The non-short-circuit & evaluates both sides. Each element of the /Next array is
            // processed against the raw action's /Next object, producing one more entry per
            // element.
            if (!objNext.IsNull() & processMultiAction)
            {
                objActionRaw = inputPDF.Navigator.GetObject("/Next", objActionRaw);
                for (int i = 0; i < objNext.GetArray().Length; i++)
                {
                    ProcessBookmarkAction(file, inputPDF, objNext.GetArray()[i], objActionRaw, strTitle, typesToLookFor, deepTreeScan, ref listBookmarks, bookmarkLevel, count, id, true, caseSensitive);
                }
            }
        }

        private bool IsWebLinkOrEMail(string address)
        {
            // The regex is built and matched while holding ThisLock, so concurrent callers run
            // this one at a time.
            lock (ThisLock)
            {
                try
                {
                    // Match for HTTP, WWW, etc.
                    System.Text.RegularExpressions.Regex regexWeblink = new System.Text.RegularExpressions.Regex(Extension.GetVariable("r_weblink_pattern", @"^(?i)https://|^(?i)http://|[a-zA-Z0-9._%+-]+@[a-zA-Z0-9.-]+\.(?:[a-zA-Z]{2}|(?i)com|org|net|edu|gov|mil|biz|info|mobi|name|aero|asia|jobs|museum)$|^(?i)file://"));

                    if (regexWeblink.Match(address).Success)
                    {
                        return true;
                    }
                    return false;
                }
                catch
                {
                    return false;
                }
            }
        }
    }
}
