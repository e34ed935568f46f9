/*
 * Converts PDF link annotations and their action dictionaries into LinkInfo records, writes those
 * records into XML, raises findings for broken links and bookmarks, and decides whether one
 * document is reachable from a TOC document using the link and bookmark lists collected per file,
 * including those held by _yappExtension. The three exported workflow actions share one flow. They
 * resolve their parameters, reset their output variables, and skip ignored or non-.pdf files. In
 * test mode they return before opening anything. They then reuse a PDFEx passed in modParams under
 * "pdfex", or load one and close it only when they loaded it themselves. Image compression is
 * found by walking each page's Resources/XObject streams, while metadata comes from the catalog's
 * Metadata stream or the Info dictionary.
 */
using Common.Logging;
using ZALVAVIA.Automator.Globals;
using Patagames.Pdf.Enums;
using Patagames.Pdf.Net;
using Patagames.Pdf.Net.BasicTypes;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using System.Xml;

namespace ZALVAVIA.Automator
{
    public partial class WorkflowExtension_PDFIUM
    {
        /// <summary>
        /// Process the hyperlinks.
        /// </summary>
        /// <param name="file">Document file path.</param>
        /// <param name="pex">PDFEx wrapper.</param>
        /// <param name="link">PdfLink.</param>
        /// <param name="action">TypeBase action to be checked.</param>
        /// <param name="iPage">Page index.</param>
        /// <param name="listHyperlinks">Hyperlinks list.</param>
        /// <param name="id">Next ID.</param>
        /// <param name="processMultiActions">True to process all actions in a dictionary.</param>
        /// <param name="caseSensitive">Case sensitive.</param>
        private void pdfium_ProcessHyperlinkActions(string file, PDFEx pex, PdfLink link, PdfTypeBase action, int iPage, ref List<LinkInfo> listHyperlinks, int id, bool processMultiActions, string caseSensitive)
        {
            // Holds the link annotation's raw Dest entry, if any. The same variable is reused
            // further down as the out target for the action's "D" entry, so it is disposed in
            // between.
            PdfTypeBase i = null;
            if (link != null)
                link.Dictionary.TryGetValue("Dest", out i);

            // An array of actions is handled by recursing once per element with the same id, so
            // all resulting records share one ID. When processMultiActions is false, only the
            // first element is processed before returning.
            if (action != null && action.Is<PdfTypeArray>())
            {
                foreach (var aa in action.As<PdfTypeArray>())
                {
                    pdfium_ProcessHyperlinkActions(file, pex, link, aa, iPage, ref listHyperlinks, id, processMultiActions, caseSensitive);
                    if (!processMultiActions)
                        return;
                }
                // The array itself never becomes a record; only its elements do.
                return;
            }
            else if ((action == null || !action.Is<PdfTypeDictionary>()) && link.Destination == null)
            {
                if (link.Dictionary != null && i == null)
                {
                    // The page is stored 1-based, so page index 0 becomes page 1.
                    LinkInfo n = new LinkInfo(iPage + 1, "", LinkType.notset, 0, "", "", false, "", "", "", "");
                    n.Action = "";
                    n.LinkType |= LinkType.inactive;
                    n.ID = id;
                    listHyperlinks.Add(n);
                    return;
                }
            }

            // The default record for every other case starts as notset. The branches below OR
            // flags into LinkType, so one record can carry several flags, for example idoc |
            // noinheritzoom | broken.
            var x = new LinkInfo(iPage + 1, "", LinkType.notset, -1, "", "", false, "", "", "", "");
            
            // A link with a resolved destination and no action is an internal GoTo jump.
            if (action == null && link != null && link.Destination != null)
            {
                x.LinkType |= LinkType.idoc;
                x.Action = "GoTo";
                // The record is flagged noinheritzoom when the destination type is known, or when
                // it has an explicit zoom other than 0. A zoom of 0 or no zoom with an Unknown
                // type keeps the viewer's current zoom.
                if (!link.Destination.DestinationType.Equals(DestinationTypes.Unknown) || (link.Destination.Zoom.HasValue && link.Destination.Zoom != 0.0f))
                {
                    x.LinkType |= LinkType.noinheritzoom;
                }
                x.IsInternalLink = true;
                // The library's destination name is the default. A raw Dest given as a name or
                // string overrides it and also becomes the Target shown in reports.
                x.DestName = link.Destination.Name;
                if (i != null && i.Is<PdfTypeName>())
                {
                    x.DestName = i.As<PdfTypeName>().Value;
                    x.Target = x.DestName;
                }
                else if (i != null && i.Is<PdfTypeString>())
                {
                    x.DestName = i.As<PdfTypeString>().UnicodeString;
                    x.Target = x.DestName;
                }

                // If the destination cannot be found in this file, the link is flagged broken and
                // its Target is replaced by the marker "(broken)".
                if (!pdfium_TestLinkDestination(file, x, pex, true))
                {
                    x.LinkType |= LinkType.broken;
                    x.Target = "(broken)";
                }
            }
            else if (action == null && i != null)
            {
                x.LinkType |= LinkType.idoc;
                x.Action = "GoTo";
                x.IsInternalLink = true;
                if (i.Is<PdfTypeName>())
                {
                    x.DestName = i.As<PdfTypeName>().Value;
                    x.Target = x.DestName;
                }
                else if (i.Is<PdfTypeString>())
                {
                    x.DestName = i.As<PdfTypeString>().UnicodeString;
                    x.Target = x.DestName;
                }

                if (!pdfium_TestLinkDestination(file, x, pex, true))
                {
                    x.LinkType |= LinkType.broken;
                    x.Target = "(broken)";
                }
            }

            // The Dest object is released here because i is about to be overwritten by the lookup
            // of the action's "D" entry.
            if (i != null)
                i.Dispose();

            // d is non-null only for dictionary actions. It drives both building the action fields
            // and following the "Next" chain below.
            PdfTypeDictionary d = null;
            if (action != null)
            {
                d = action.Is<PdfTypeDictionary>() ? action.As<PdfTypeDictionary>() : null;

                #region Build the action
                PdfTypeBase s = null;
                PdfTypeName os = null;
                // The "S" entry names the action type, such as GoTo or URI. os stays null when S
                // is absent or is not a name, and that case is treated as an inactive link further
                // down.
                if (d != null && d.TryGetValue("S", out s))
                {
                    if (s.Is<PdfTypeName>())
                    {
                        os = (PdfTypeName)s;
                    }
                    s.Dispose();
                }

                try
                {
                    if (os != null)
                    {
                        x.Action = os.Value.ToString();
                        // A "D" entry in the action overrides any DestName and Target taken from
                        // the annotation's own Dest, using the same name-or-string rule.
                        if ((action.As<PdfTypeDictionary>()).TryGetValue("D", out i))
                        {
                            if (i != null && i.Is<PdfTypeName>())
                            {
                                x.DestName = i.As<PdfTypeName>().Value;
                                x.Target = x.DestName;
                            }
                            else if (i.Is<PdfTypeString>())
                            {
                                x.DestName = i.As<PdfTypeString>().UnicodeString;
                                x.Target = x.DestName;
                            }
                        }
                        if (i != null)
                            i.Dispose();

                        string destFile = "";
                        try
                        {
                            // GetDestinationFile resolves which file the action points to. If it
                            // throws, the record is added flagged unknown and the method returns
                            // at once, so this record's ID is not set here and its Next chain is
                            // not followed.
                            destFile = GetDestinationFile(file, d, x);
                        }
                        catch
                        {
                            // Flags are removed by subtraction, which is only correct when the bit
                            // is actually set, hence the check. For example, rooted | unknown
                            // minus rooted leaves unknown, but subtracting an unset bit would
                            // corrupt the other flags.
                            if ((x.LinkType & LinkType.rooted) == LinkType.rooted)
                                x.LinkType -= LinkType.rooted;
                            x.LinkType |= LinkType.unknown;
                            if ((x.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom)
                                x.LinkType -= LinkType.noinheritzoom;
                            listHyperlinks.Add(x);
                            return;
                        }

                        try
                        {
                            // DestPage is copied from the annotation's destination when there is
                            // one. Exceptions from reading it are swallowed, so DestPage keeps its
                            // earlier value.
                            if (link.Destination != null)
                                x.DestPage = link.Destination.PageIndex;
                        }
                        catch { }

                        // The action dictionary, the resolved file and the action name are handed
                        // on to pdfium_ProcessActionType to fill in the type-specific fields of x.
                        pdfium_ProcessActionType(file, pex, d, destFile, os, x, caseSensitive);

                        // FullTargetPath is the resolved destination file. Internal links point at
                        // the current document instead, whether IsInternalLink was set by the
                        // branches above or during the call above.
                        x.FullTargetPath = destFile;
                        if (x.IsInternalLink)
                            x.FullTargetPath = file;
                    }
                    else
                    {
                        // An action dictionary without a usable S entry does nothing when clicked,
                        // so it is reported as inactive and loses any zoom flag.
                        x.Action = "";
                        x.LinkType |= LinkType.inactive;
                        if ((x.LinkType & LinkType.noinheritzoom) == LinkType.noinheritzoom)
                            x.LinkType -= LinkType.noinheritzoom;
                    }
                }
                catch (Exception ex)
                {
                    // Errors while building the action are only logged. The partly filled record
                    // is still added below.
                    Logger.Error(ex);
                }
                #endregion
            }

            // Every record produced from one link, including array elements and Next-chain
            // actions, carries the same id passed in by the caller.
            x.ID = id;
            listHyperlinks.Add(x);

            if (d != null)
            {
                #region Check for a multi-action
                // Per the PDF action model, "Next" holds one follow-up action dictionary or an
                // array of them. Only a non-empty value marks x as multiaction. The follow-up
                // actions are turned into their own records only when processMultiActions is true,
                // and an array value goes through the array branch at the top.
                if (d.TryGetValue("Next", out PdfTypeBase s))
                {
                    s = s.Resolve();
                    if ((s.Is<PdfTypeDictionary>() && s.As<PdfTypeDictionary>().Count > 0) || (s.Is<PdfTypeArray>() && s.As<PdfTypeArray>().Count > 0))
                    {
                        x.LinkType |= LinkType.multiaction;
                        if (processMultiActions)
                        {
                            pdfium_ProcessHyperlinkActions(file, pex, link, s, iPage, ref listHyperlinks, id, processMultiActions, caseSensitive);
                        }
                    }
                }
                #endregion
            }

        }


        /// <summary>
        /// Add the details of a link or bookmark to the XML document.
        /// </summary>
        /// <param name="x">Document.</param>
        /// <param name="li">LinkInfo.</param>
        /// <param name="isBookmark">True if it's a bookmark.</param>
        private void AddLinkToVar(XmlDocument x, LinkInfo li, bool isBookmark = false)
        {
            // Appends a "link" or "bookmark" element under the document's root element, with one
            // child per LinkInfo field. Null strings become empty text, and DestPage -1 is written
            // as empty text, while page 3 is written as "3".
            XmlNode n = x.DocumentElement.AppendChild(XmlHelper.Child(x, isBookmark ? "bookmark" : "link", ""));
            n.AppendChild(XmlHelper.Child(x, "action", string.IsNullOrEmpty(li.Action) ? "" : li.Action));
            n.AppendChild(XmlHelper.Child(x, "destname", string.IsNullOrEmpty(li.DestName) ? "" : li.DestName));
            n.AppendChild(XmlHelper.Child(x, "destpage", li.DestPage == -1 ? "" : li.DestPage.ToString()));
            n.AppendChild(XmlHelper.Child(x, "destraw", string.IsNullOrEmpty(li.DestRaw) ? "" : li.DestRaw));
            n.AppendChild(XmlHelper.Child(x, "fulldestpath", string.IsNullOrEmpty(li.FullTargetPath) ? "" : li.FullTargetPath));
            n.AppendChild(XmlHelper.Child(x, "isinternal", li.IsInternalLink.ToString()));
            n.AppendChild(XmlHelper.Child(x, "jscode", string.IsNullOrEmpty(li.JSCode) ? "" : li.JSCode));
            n.AppendChild(XmlHelper.Child(x, "linktype", li.LinkType.ToString()));
            n.AppendChild(XmlHelper.Child(x, "name", string.IsNullOrEmpty(li.Name) ? "" : li.Name));
            n.AppendChild(XmlHelper.Child(x, "page", li.Page.ToString()));
            n.AppendChild(XmlHelper.Child(x, "target", string.IsNullOrEmpty(li.Target) ? "" : li.Target));
            n.AppendChild(XmlHelper.Child(x, "targetfile", string.IsNullOrEmpty(li.TargetFile) ? "" : li.TargetFile));
        }

        /// <summary>
        /// Add finding about a bad bookmark.
        /// </summary>
        /// <param name="activity">The activity.</param>
        /// <param name="implementationIndex">The implementation index.</param>
        /// <param name="li">Link info.</param>
        /// <param name="sourceFile">Source file.</param>
        private void ReportBrokenBookmark(IWorkflowActivity activity, int implementationIndex, LinkInfo li, string sourceFile)
        {
            // A bookmark is reported only when it carries the broken or corrupt flag. The finding
            // text is a wrapped localisation key that is filled with the bookmark name and its
            // target file.
            if ((li.LinkType & LinkType.broken) == LinkType.broken || (li.LinkType & LinkType.corrupt) == LinkType.corrupt)
            {
                Extension.FindingPDF(activity, implementationIndex, sourceFile, sourceFile, false, new string[] { 
                    I18N.AddWrapper("i18n_txt_rpt_pdf_bookmark_is_not_working", new string[] { li.Name, li.TargetFile }) 
                });
            }
        }


        /// <summary>
        /// Add finding about a bad link.
        /// </summary>
        /// <param name="activity">The activity.</param>
        /// <param name="implementationIndex">The implementation index.</param>
        /// <param name="li">Link info.</param>
        /// <param name="sourceFile">Source file.</param>
        private void ReportBrokenLink(IWorkflowActivity activity, int implementationIndex, LinkInfo li, string sourceFile)
        {
            // The same rule applies as for bookmarks, but the page number is zero-padded to six
            // digits, so page 7 appears as "000007".
            if ((li.LinkType & LinkType.broken) == LinkType.broken || (li.LinkType & LinkType.corrupt) == LinkType.corrupt)
            {
                Extension.FindingPDF(activity, implementationIndex, sourceFile, sourceFile, false, new string[] {
                    I18N.AddWrapper("i18n_txt_rpt_pdf_hyperlink_is_not_working", new string[] { li.Page.ToString("000000"), li.TargetFile })
                });
            }
        }

        /// <summary>
        /// Determine if two documents are linked together (links or bookmarks)
        /// </summary>
        /// <param name="tocFile">TOC file.</param>
        /// <param name="file">Document file path.</param>
        /// <returns>True if linked or not base on the options.</returns>
        private bool IsLinked(string tocFile, string file)
        {
            // Each TargetFile is expanded against the TOC file's own folder before comparing. This
            // makes relative targets such as "sub\a.pdf" match a full path ending in that folder
            // plus "sub\a.pdf".
            string sourceFilePath = new FileInfo(tocFile).DirectoryName;

            // Test the link files.
            if (_listHyperlinks.ContainsKey(tocFile))
            {
                // A document counts as linked when its path ends with a built target path,
                // compared case-insensitively through ToLower. Four sources are checked in order,
                // and the first match returns true: own hyperlinks, YAPP hyperlinks, own bookmarks
                // and YAPP bookmarks.
                foreach (LinkInfo li in _listHyperlinks[tocFile])
                {
                    if (file.ToLower().EndsWith(Extension.BuildFullPath(sourceFilePath, li.TargetFile, false).ToLower()))
                        return true;
                }
            }

            // Test the link files from YAPP
            if (_yappExtension._listHyperlinks != null)
            {
                // The YAPP lists are checked for null before use, while this class's own
                // dictionaries are used directly.
                if (_yappExtension._listHyperlinks.ContainsKey(tocFile))
                {
                    foreach (LinkInfo li in _yappExtension._listHyperlinks[tocFile])
                    {
                        if (file.ToLower().EndsWith(Extension.BuildFullPath(sourceFilePath, li.TargetFile, false).ToLower()))
                            return true;
                    }
                }
            }

            // Test the bookmark links.
            if (_listBookmarks.ContainsKey(tocFile))
            {
                foreach (LinkInfo li in _listBookmarks[tocFile])
                {
                    if (file.ToLower().EndsWith(Extension.BuildFullPath(sourceFilePath, li.TargetFile, false).ToLower()))
                        return true;
                }
            }

            // Test the bookmark links from YAPP.
            if (_yappExtension._listBookmarks != null)
            {
                if (_yappExtension._listBookmarks.ContainsKey(tocFile))
                {
                    foreach (LinkInfo li in _yappExtension._listBookmarks[tocFile])
                    {
                        if (file.ToLower().EndsWith(Extension.BuildFullPath(sourceFilePath, li.TargetFile, false).ToLower()))
                            return true;
                    }
                }
            }

            // No link.
            return false;
        }

        #region Check for image compression
        /// <summary>
        /// Check for image compression.
        /// </summary>
        /// <param name="activity">Activity.</param>
        /// <param name="modParams">Action params.</param>
        [Export("MethodExport"), WorkflowExtensionExport(Id = "{AB632441-31C1-4C1A-886D-E849B5CDBD9D}", Category = "PDFIUM", Subject = "Misc", Check = "Check for image compression", Parameters = "pdf,ignore_file_list,show_ignored,hide_findings,save_result_to,report_text,compression_name,full_search,save_success_to,save_error_to", LicKey = "PDF")]
        public void pdfium_CheckForImageCompression(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Apart from "pdfex", these keys match the Parameters list in the export attribute.
            // "pdfex" is only read from modParams and carries an already opened document from the
            // caller.
            const string P_PDF = "pdf";
            const string P_FULL_SEARCH = "full_search";
            const string P_PDFEX = "pdfex";
            const string P_IGNORE_FILE_LIST = "ignore_file_list";
            const string P_SHOW_IGNORED = "show_ignored";
            const string P_COMPRESSION_NAME = "compression_name";
            const string P_HIDE_FINDINGS = "hide_findings";
            const string P_SAVE_RESULT_TO = "save_result_to";
            const string P_SAVE_SUCCESS_TO = "save_success_to";
            const string P_SAVE_ERROR_TO = "save_error_to";
            const string P_REPORT_TEXT = "report_text";

            // The index selects which implementation's ActionParameters are read. modParams values
            // are passed alongside to every parameter lookup.
            int implIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> p = activity.Implementations[implIndex].ActionParameters;

            string sPDF = Extension.GetParamResolved(P_PDF, p, modParams, false);
            string sIgnoreList = Extension.GetParam(P_IGNORE_FILE_LIST, p, modParams);
            // Defaults apply when a parameter is absent: show_ignored is false, hide_findings is
            // false and full_search is true.
            bool bShowIgnore = Misc.BoolFromString(Extension.GetParam(P_SHOW_IGNORED, p, modParams, "false"));
            bool bHideFindings = Misc.BoolFromString(Extension.GetParamResolved(P_HIDE_FINDINGS, p, modParams, false, "false"));
            bool bFullSearch = Misc.BoolFromString(Extension.GetParamResolved(P_FULL_SEARCH, p, modParams, false, "true"));

            string sSaveResult = Extension.GetParamResolved(P_SAVE_RESULT_TO, p, modParams, false, "").Trim();
            string sSaveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, p, modParams, false, "").Trim();
            string sSaveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, p, modParams, false, "").Trim();

            string sReportText = Extension.GetParamResolved(P_REPORT_TEXT, p, modParams, false, "").Trim();
            string sCompressionName = Extension.GetParamResolved(P_COMPRESSION_NAME, p, modParams, false, "").Trim();

            // Ensure empty defaults.
            if (!string.IsNullOrEmpty(sSaveErrorTo)) Extension.SetVariable(sSaveErrorTo, "");
            // The result variable starts empty and the success variable starts as "true". The
            // ignored and non-PDF exits below turn success back to "false".
            if (!string.IsNullOrEmpty(sSaveResult)) Extension.SetVariable(sSaveResult, "");
            if (!string.IsNullOrEmpty(sSaveSuccessTo)) Extension.SetVariable(sSaveSuccessTo, "true");

            if (pdfium_IgnoreThisDocument(activity, implIndex, true, sPDF, sIgnoreList, bShowIgnore))
            {
                if (!string.IsNullOrEmpty(sSaveSuccessTo)) Extension.SetVariable(sSaveSuccessTo, "false"); 
                return;
            }

            // Only paths ending in ".pdf" are checked, ignoring case under the current culture.
            if (!sPDF.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
                if (!string.IsNullOrEmpty(sSaveSuccessTo)) Extension.SetVariable(sSaveSuccessTo, "false");
                return;
            }

            // In test mode the parameters are validated and the output variables reset, but the
            // document is never opened.
            if (activity.IsTest) return;

            #region Check for image compression

            // User load pdf or we need to?
            PDFEx pex;
            bool bLoadedHere = false;
            // The bLoadedHere flag records whether this method opened the document, so that a
            // PDFEx owned by the caller is not closed here.
            if (modParams == null || !modParams.ContainsKey(P_PDFEX))
            {
                pex = pdfium_TryLoadPDF(sPDF, modParams, true, false, null);
                bLoadedHere = true;
            }
            else
            {
                pex = (PDFEx)modParams[P_PDFEX].Value;
            }

            // An unopenable document is reported through HandleError, which receives the success
            // and error variables, and the error variable is then set to a fixed message.
            if (pex.PdfiumDoc == null)
            {
                Extension.HandleError(activity, implIndex, sSaveSuccessTo, sSaveErrorTo, !bHideFindings, I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), sPDF, null);
                if (!string.IsNullOrEmpty(sSaveErrorTo)) Extension.SetVariable(sSaveErrorTo, "Could not open document");
                return;
            }
            else
            {
                try
                {
                    // The returned page numbers are 1-based. An empty list produces no finding and
                    // leaves success at "true".
                    List<int> foundPages = pdfium_ContainsCompression(pex.PdfiumDoc, sCompressionName, bFullSearch);
                    if (foundPages.Count > 0)
                    {
                        // Set report bind variable.
                        if (!string.IsNullOrEmpty(sSaveResult))
                        {
                            // Pages are joined with ", ", so hits on pages 2 and 5 give "2, 5".
                            Extension.SetVariable(sSaveResult, string.Join(", ", foundPages));

                            // Build up the report text again from the updated binding variable.
                            sReportText = Extension.GetParamResolved(P_REPORT_TEXT, p, modParams, false, "").Trim();
                        }

                        // There are three finding forms. Without report text and without a report
                        // style, only the page list is passed. With a report style, the PDF path
                        // is passed before the page list. With report text, that text replaces
                        // both.
                        if (!bHideFindings && string.IsNullOrEmpty(sReportText) && string.IsNullOrEmpty(activity.ReportStyle))
                        {
                            Extension.FindingPDF(activity, implIndex, sPDF, "Images with invalid compression found (page list)", false, new string[] { string.Join(", ", foundPages) });
                        }
                        else if (!bHideFindings && string.IsNullOrEmpty(sReportText) && !string.IsNullOrEmpty(activity.ReportStyle))
                        {
                            Extension.FindingPDF(activity, implIndex, sPDF, sPDF + ": Images with invalid compression found (page list)", false, new string[] { sPDF, string.Join(", ", foundPages) });
                        }
                        else if (!bHideFindings && !string.IsNullOrEmpty(sReportText))
                        {
                            Extension.FindingPDF(activity, implIndex, sPDF, sPDF + ": Images with invalid compression found", false, new string[] { sReportText });
                        }
                    }
                }
                catch (Exception ex)
                {
                    // Exceptions from the scan go to HandleError with the success and error
                    // variables, so the failure is reported rather than treated as "no compression
                    // found".
                    Extension.HandleError(activity, implIndex, sSaveSuccessTo, sSaveErrorTo, !bHideFindings, "Error checking for compression. ", ex);
                }
                #endregion

                // Close failures are ignored, and only a document opened by this method is closed.
                try { if (bLoadedHere) pex.Close(modParams); } catch { } // Always close the file.
            }
        }

        /// <summary>
        /// Determine if a image contains invalid compression.
        /// </summary>
        /// <param name="pdf">PDF document.</param>
        /// <param name="compressionName">Compression name.</param>
        /// <param name="fullSearch">Do a full search or exit on first find.</param>
        /// <returns>List of pages.</returns>
        private List<int> pdfium_ContainsCompression(PdfDocument pdf, string compressionName, bool fullSearch)
        {
            // Pages are visited in document order. With fullSearch false the loop stops at the
            // first hit, so hits on page indexes 1 and 4 give [2, 5] in a full search but only [2]
            // otherwise.
            List<int> d = new List<int>();
            foreach (PdfPage page in pdf.Pages)
            {
                if (pdfium_ContainsCompression(page, compressionName))
                {
                    d.Add(page.PageIndex + 1);
                    if (!fullSearch) { break; }
                }
                page.Dispose();
            }
            return d;
        }

        /// <summary>
        /// Determine if a page has invalid compression.
        /// </summary>
        /// <param name="page">Page.</param>
        /// <param name="compressionName">Compression name.</param>
        /// <returns>True if invalid compression found.</returns>
        private bool pdfium_ContainsCompression(PdfPage page, string compressionName)
        {

            // The page's Resources entry may be an indirect reference, so it is resolved first. A
            // missing or empty Resources dictionary means the page has no images to check.
            if (page.Dictionary.TryGetValue("Resources", out PdfTypeBase resources))
            {
                resources = resources.Resolve();
                if (resources.Is<PdfTypeDictionary>() && resources.As<PdfTypeDictionary>().Count > 0)
                {
                    if (resources.As<PdfTypeDictionary>().TryGetValue("XObject", out PdfTypeBase xobject))
                    {
                        xobject = xobject.Resolve();
                        if (xobject.Is<PdfTypeDictionary>())
                        {
                            // Each XObject entry is a named resource. Only stream values are
                            // examined, and form XObjects are skipped by the Subtype test below.
                            foreach (PdfTypeBase o in xobject.As<PdfTypeDictionary>().Values)
                            {
                                if (o.Is<PdfTypeStream>())
                                {
                                    PdfTypeStream s = o.As<PdfTypeStream>();
                                    // A stream counts only when it has both a Subtype and a Filter
                                    // entry. Unfiltered images therefore never match.
                                    if (s.Dictionary.TryGetValue("Subtype", out PdfTypeBase subType) && s.Dictionary.TryGetValue("Filter", out PdfTypeBase filterStreamType))
                                    {
                                        // A match needs an Image subtype and a Filter that is a
                                        // single name equal to compressionName by exact,
                                        // case-sensitive comparison. A Filter given as an array of
                                        // several filters is not matched.
                                        if (subType.Is<PdfTypeName>() && subType.As<PdfTypeName>().Value.Equals("Image") && filterStreamType.Is<PdfTypeName>() && filterStreamType.As<PdfTypeName>().Value.Equals(compressionName))
                                        {
                                            // The matched objects are disposed before the early
                                            // return, since the normal cleanup further down is
                                            // skipped.
                                            filterStreamType.Dispose();
                                            xobject.Dispose();
                                            o.Dispose();
                                            resources.Dispose();
                                            return true;
                                        }
                                        filterStreamType.Dispose();
                                    }
                                    o.Dispose();
                                }
                            }
                            xobject.Dispose();
                        }
                    }
                    resources.Dispose();
                }
            }
            return false;
        }
        #endregion

        #region PDF MetaData (XMP)
        /// <summary>
        /// Retrieve the PDF MetaData (XMP).
        /// </summary>
        /// <param name="activity">Activity.</param>
        /// <param name="modParams">Action params.</param>
        [Export("MethodExport"), WorkflowExtensionExport(Id = "{2E101423-CABE-41DE-BE13-1820BB122A8A}", Category = "PDFIUM", Subject = "Misc", Check = "Retrieve Metadata XMP from PDF document", Parameters = "pdf,ignore_file_list,show_ignored,save_value_to,save_error_to,save_success_to,report_error", LicKey = "PDF")]
        public void pdfium_GetPDFMetaData(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // Apart from "pdfex", these keys match the export attribute's Parameters. "pdfex" lets
            // a caller pass an already opened PDFEx.
            const string P_PDF = "pdf";
            const string P_PDFEX = "pdfex";
            const string P_IGNORE_FILE_LIST = "ignore_file_list";
            const string P_SHOW_IGNORED = "show_ignored";
            const string P_REPORT_ERROR = "report_error";
            const string P_SAVE_VALUE_TO = "save_value_to";
            const string P_SAVE_ERROR_TO = "save_error_to";
            const string P_SAVE_SUCCESS_TO = "save_success_to";

            int implIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> p = activity.Implementations[implIndex].ActionParameters;

            string sPDF = Extension.GetParamResolved(P_PDF, p, modParams, false);
            string sIgnoreList = Extension.GetParam(P_IGNORE_FILE_LIST, p, modParams);
            bool bShowIgnore = Misc.BoolFromString(Extension.GetParam(P_SHOW_IGNORED, p, modParams, "false"));

            string sSaveOutputTo = Extension.GetParamResolved(P_SAVE_VALUE_TO, p, modParams, false, "").Trim();
            string sErrorSaveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, p, modParams, false, "");
            string sSaveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, p, modParams, false, "");
            // report_error defaults to false and is passed to every HandleError call below as the
            // flag that controls reporting.
            bool bReportError = Misc.BoolFromString(Extension.GetParam(P_REPORT_ERROR, p, modParams, "false"));

            // Unlike the compression check, the ignored, non-PDF and test-mode exits leave the
            // output variables untouched, because they are reset only after these checks.
            if (pdfium_IgnoreThisDocument(activity, implIndex, true, sPDF, sIgnoreList, bShowIgnore))
            {
                return;
            }

            if (!sPDF.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
                return;
            }

            if (activity.IsTest) return;

            // Ensure empty defaults.
            if (!string.IsNullOrEmpty(sSaveOutputTo)) Extension.SetVariable(sSaveOutputTo, "");
            // The value variable is cleared and success is set to "true". The error paths below go
            // through HandleError, which receives the success variable.
            if (!string.IsNullOrEmpty(sSaveSuccessTo)) Extension.SetVariable(sSaveSuccessTo, "true");

            #region Actual method

            // User load pdf or we need to?
            PDFEx pex;
            bool bLoadedHere = false;
            // The document opened by the caller is reused when present. Otherwise it is loaded
            // here and bLoadedHere marks it for closing.
            if (modParams == null || !modParams.ContainsKey(P_PDFEX))
            {
                pex = pdfium_TryLoadPDF(sPDF, modParams, true, false, null);
                bLoadedHere = true;
            }
            else
            {
                pex = (PDFEx)modParams[P_PDFEX].Value;
            }

            // An unopenable document ends the action with an error, and the error variable is set
            // to a fixed message.
            if (pex.PdfiumDoc == null)
            {
                Extension.HandleError(activity, implIndex, sSaveSuccessTo, sErrorSaveErrorTo, bReportError, I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), sPDF, null);
                if (!string.IsNullOrEmpty(sErrorSaveErrorTo)) Extension.SetVariable(sErrorSaveErrorTo, "Could not open document");
                return;
            }
            else
            {
                #region Get MetaData
                try
                {
                    // The catalog's Metadata entry is usually an indirect reference to the XMP
                    // stream, so it is resolved before the stream is read.
                    if (pex.PdfiumDoc.Root.TryGetValue("Metadata", out PdfTypeBase i))
                    {
                        PdfTypeBase b = i.Resolve();
                        // DecodedText is the stream content after its filters are undone, which is
                        // the XMP packet as text. A value that is not a stream makes the cast
                        // yield null, and the resulting exception reaches the same catch as a
                        // missing entry.
                        string md = (b as PdfTypeStream).DecodedText;

                        // Save to something?
                        if (!string.IsNullOrEmpty(sSaveOutputTo)) Extension.SetVariable(sSaveOutputTo, md);

                        i.Dispose();
                    }
                    else
                    {
                        // A missing Metadata entry is thrown on purpose so that it is reported by
                        // the single HandleError path below.
                        throw new Exception("Metadata not found");
                    }
                }
                catch (Exception ex)
                {
                    Extension.HandleError(activity, implIndex, sSaveSuccessTo, sErrorSaveErrorTo, bReportError, "Error in MetaData detection: " + sPDF, ex);
                }
                #endregion

                // Close failures are ignored, and only a document loaded by this method is closed.
                try { if (bLoadedHere) pex.Close(modParams); } catch { } // Always close the file.
            }
            #endregion
        }
        #endregion

        #region PDF MetaData (Info)
        /// <summary>
        /// Retrieve the PDF's MetaData (Info Dictionary) item by name.
        /// </summary>
        /// <param name="activity">Activity.</param>
        /// <param name="modParams">Action params.</param>
        [Export("MethodExport"), WorkflowExtensionExport(Id = "{A7391039-E8BC-4CEC-9570-7C1ABA8EB294}", Category = "PDFIUM", Subject = "Misc", Check = "Retrieve Info dictionary item from PDF document", Parameters = "pdf,ignore_file_list,show_ignored,save_value_to,item_name,save_success_to,save_error_to,report_error", LicKey = "PDF")]
        public void pdfium_GetPDFInfoItem(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            const string P_PDF = "pdf";
            const string P_ITEM_NAME = "item_name";
            const string P_PDFEX = "pdfex";
            const string P_IGNORE_FILE_LIST = "ignore_file_list";
            const string P_SHOW_IGNORED = "show_ignored";
            const string P_REPORT_ERROR = "report_error";
            const string P_SAVE_VALUE_TO = "save_value_to";
            const string P_SAVE_ERROR_TO = "save_error_to";
            const string P_SAVE_SUCCESS_TO = "save_success_to";

            int implIndex = Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> p = activity.Implementations[implIndex].ActionParameters;

            string sPDF = Extension.GetParamResolved(P_PDF, p, modParams, false);
            string sIgnoreList = Extension.GetParam(P_IGNORE_FILE_LIST, p, modParams);
            bool bShowIgnore = Misc.BoolFromString(Extension.GetParam(P_SHOW_IGNORED, p, modParams, "false"));

            string sSaveOutputTo = Extension.GetParamResolved(P_SAVE_VALUE_TO, p, modParams, false, "").Trim();
            // "item_name" is read first, and "metadata_item_name" is used when it is empty.
            string sItemName = Extension.GetParamResolved(P_ITEM_NAME, p, modParams, false, "").Trim();

            // Get item name from modern resolve.
            if (string.IsNullOrEmpty(sItemName))
                sItemName = Extension.GetParamResolved("metadata_item_name", p, modParams, false, "").Trim();

            string sSaveSuccessTo = Extension.GetParamResolved(P_SAVE_SUCCESS_TO, p, modParams, false, "").Trim();
            string sSaveErrorTo = Extension.GetParamResolved(P_SAVE_ERROR_TO, p, modParams, false, "").Trim();
            // report_error defaults to false and is passed to every HandleError call below.
            bool bReportError = Misc.BoolFromString(Extension.GetParam(P_REPORT_ERROR, p, modParams, "false"));

            // Ensure empty defaults.
            if (!string.IsNullOrEmpty(sSaveSuccessTo)) Extension.SetVariable(sSaveSuccessTo, "false");
            // Success was set to "false" just before, so the ignored, non-PDF and test-mode exits
            // below leave it "false". It becomes "true" only once an item name is present.
            if (!string.IsNullOrEmpty(sSaveOutputTo)) Extension.SetVariable(sSaveOutputTo, "");

            if (pdfium_IgnoreThisDocument(activity, implIndex, true, sPDF, sIgnoreList, bShowIgnore))
            {
                return;
            }

            if (!sPDF.EndsWith(".pdf", StringComparison.CurrentCultureIgnoreCase))
            {
                return;
            }

            if (activity.IsTest) return;

            // A missing item name is an error even though a document could be read. No document is
            // opened in that case.
            if (string.IsNullOrEmpty(sItemName))
            {
                Extension.HandleError(activity, implIndex, sSaveSuccessTo, sSaveErrorTo, bReportError, "Missing metadata item name", null);
                return;
            }
            else
            {
                // Ensure empty defaults.
                if (!string.IsNullOrEmpty(sSaveOutputTo)) Extension.SetVariable(sSaveOutputTo, "");
                if (!string.IsNullOrEmpty(sSaveSuccessTo)) Extension.SetVariable(sSaveSuccessTo, "true");

                #region Actual method

                // User load pdf or we need to?
                PDFEx pex;
                bool bLoadedHere = false;
                // An open PDFEx from the caller is reused. Otherwise the file is loaded here and
                // closed at the end.
                if (modParams == null || !modParams.ContainsKey(P_PDFEX))
                {
                    pex = pdfium_TryLoadPDF(sPDF, modParams, true, false, null);
                    bLoadedHere = true;
                }
                else
                {
                    pex = (PDFEx)modParams[P_PDFEX].Value;
                }

                // An unopenable document is reported through HandleError, and the error variable
                // is set to a fixed message.
                if (pex.PdfiumDoc == null)
                {
                    Extension.HandleError(activity, implIndex, sSaveSuccessTo, sSaveErrorTo, bReportError, I18N.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), sPDF, null);
                    if (!string.IsNullOrEmpty(sSaveErrorTo)) Extension.SetVariable(sSaveErrorTo, "Could not open document");
                    return;
                }
                else
                {
                    #region Get MetaData
                    string b = "";
                    // The match is case-sensitive. The listed names read the library's document
                    // properties, and "ModifyDate" reads ModificationDate. Any other name,
                    // including a built-in name in a different case, is looked up directly in the
                    // Info dictionary.
                    switch (sItemName)
                    {
                        case "Creator": b = pex.PdfiumDoc.Creator; break;
                        case "Subject": b = pex.PdfiumDoc.Subject; break;
                        case "Keywords": b = pex.PdfiumDoc.Keywords; break;
                        case "Producer": b = pex.PdfiumDoc.Producer; break;
                        case "Author": b = pex.PdfiumDoc.Author; break;
                        case "CreationDate": b = pex.PdfiumDoc.CreationDate; break;
                        case "ModifyDate": b = pex.PdfiumDoc.ModificationDate; break;
                        case "Title": b = pex.PdfiumDoc.Title; break;
                        default:
                            // Not a built-in so the user must know the key name.
                            if (pex.PdfiumDoc.Info.TryGetValue(sItemName, out PdfTypeBase c))
                            {
                                // Only string values are supported; any other value type is
                                // reported as an error.
                                if (c as PdfTypeString != null)
                                    b = (c as PdfTypeString).UnicodeString;
                                else
                                    Extension.HandleError(activity, implIndex, sSaveSuccessTo, sSaveErrorTo, bReportError, "Unsupported metadata item type", null);
                            }
                            else
                            {
                                // An absent key is reported as an error. b stays empty, so no
                                // value is saved.
                                Extension.HandleError(activity, implIndex, sSaveSuccessTo, sSaveErrorTo, bReportError, "Unknown metadata item name", null);
                            }
                            break;
                    }

                    // Save to something?
                    if (!string.IsNullOrEmpty(sSaveOutputTo) && !string.IsNullOrEmpty(b)) Extension.SetVariable(sSaveOutputTo, b);
                    #endregion

                    // Close failures are ignored, and only a document opened by this method is
                    // closed.
                    try { if (bLoadedHere) pex.Close(modParams); } catch { } // Always close the file.
                }
                #endregion
            }
        }
        #endregion
    }
}
