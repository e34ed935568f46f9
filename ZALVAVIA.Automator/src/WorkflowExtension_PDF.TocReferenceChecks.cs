/*
 * Checks that each file under a submission folder is reached from a table-of-contents PDF, and
 * reports as a finding each file that no TOC reaches. Check_VNeeS_011 has two modes. Without
 * toc_file, it scans the sequence folder against a fixed chain of TOC PDFs plus the list stored in
 * runtime data under r_m2_m3_tocsies. With toc_file, it reads that PDF's hyperlinks and bookmarks,
 * merging a nested 3e-gmo TOC for p3-toc, and compares them with the files in its folder.
 * Check_VNeeS_011_CTD runs the same comparison for every file matching toc_file under the app path
 * and appends each match to r_m2_m3_tocsies. Those TOCs therefore count in the first check only
 * after the CTD check has added them. Extracted links are passed to the cache-update helpers,
 * later calls reuse _listHyperlinks and _listBookmarks entries by TOC path, and documents that
 * load as PDFEx are handed to the pdfium extension.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.IO;
using ZALVAVIA.Automator.Globals;
using YAPP = Zalvavia.YAPP;

namespace ZALVAVIA.Automator
{
    public partial class WorkflowExtension_PDF
    {
        /// <summary>
        /// Reports files that no table of contents reaches, and optionally any TOC link or bookmark
        /// into an add-info folder. The result is delivered only through Extension.FindingPDF
        /// calls; the method returns nothing and stops early, without a finding, when the TOC
        /// folder is missing or the TOC cannot be opened.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{5DA3C4F4-7376-40DE-9261-C8C779D6372B}", Category = "PDF", Subject = "Tables of Contents", Check = "Module TOC references (VNeeS_011)", Parameters = "toc_file,ignore_file_list,forbid_links_to_add_info,include_encrypted", LicKey = "PDF")]
        public void Check_VNeeS_011(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            // The index picks which implementation of the activity supplies ActionParameters; each
            // parameter below is looked up in those and in modParams.
            int actionParamsIndex = this.Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParameters = activity.Implementations[actionParamsIndex].ActionParameters;
            // An empty or null result selects the folder-scan mode below; any other value is
            // treated as the path of one TOC PDF.
            var strTocFile = this.Extension.GetParamResolved("toc_file", actionParameters, modParams);
            // Read unresolved; IgnoreFile resolves variables separately for each regex entry and
            // receives the file path already lowered.
            string param1 = this.Extension.GetParam("ignore_file_list", actionParameters, modParams);
            // Defaults to "false", so add-info links are only reported when the parameter is set
            // explicitly.
            var boolForbidLinksToAddInfo = Misc.BoolFromString(this.Extension.GetParamResolved("forbid_links_to_add_info", actionParameters, modParams, false, "false"));
            var boolIncludeEncryptedDocs = Misc.BoolFromString(this.Extension.GetParam("include_encrypted", actionParameters, modParams, "false"));
            // Neither process_multi_actions nor case_sensitive appears in the export's Parameters
            // list; multi-actions default to false.
            var boolProcessMultiActions = Misc.BoolFromString(this.Extension.GetParam("process_multi_actions", actionParameters, modParams, "false"));
            // Kept as a string and passed unchanged to the hyperlink and bookmark readers.
            var caseSensitive = this.Extension.GetParamResolved("case_sensitive", actionParameters, modParams);
            if (string.IsNullOrEmpty(strTocFile))
            {
                // If TOC is not present we are not checking based on master table of contents file.

                DirectoryInfo d = new DirectoryInfo(Convert.ToString(this.Extension.GetVariable<string>("r_sequence_path_backslash")));
                // Walks every file in every subfolder of the sequence path; each one must be
                // linked from some TOC or it is reported.
                foreach (string file in IO.EnumerateFiles(d.FullName, "*.*", System.IO.SearchOption.AllDirectories, null))
                {
                    string directoryName = new FileInfo(file).DirectoryName;
                    // Don't check links to gtoc.pdf from gtoc.pdf
                    if(file.Equals(Path.Combine(d.FullName, "gtoc.pdf"), StringComparison.InvariantCultureIgnoreCase)) { continue; }

                    // Set check if Gtoc has a link or bookmark to a file in add-info
                    if (file.ToLower().Contains(@"\add-info\")) {
                        // The single & evaluates IsLinked even when the forbid flag is false, and
                        // both sides must be true for the finding.
                        if (this.IsLinked(Path.Combine(d.FullName, "gtoc.pdf"), file) & boolForbidLinksToAddInfo)
                        {
                            Extension.FindingPDF(activity, actionParamsIndex, Path.GetFileName(strTocFile), "gtoc.pdf should not have a link or bookmark to files in add-info", true, file);
                        }
                        // Every file under an add-info folder leaves the loop here, so add-info
                        // files are never reported as missing a link, whatever the flag.
                        continue;
                    }
                    
                    // Skip files in add-info
                    if (string.IsNullOrEmpty(param1))
                    {
                        // Without an ignore list only the add-info rule applies; with one,
                        // IgnoreFile decides and the add-info substring test is not repeated here.
                        if (file.ToLower().Contains(@"\add-info\"))
                            continue;
                    }
                    else if (this.IgnoreFile(file.ToLower(), param1))
                        continue;

                    // The fixed TOCs are tried in order, gtoc.pdf first, then the p1 to p6 module
                    // TOCs and the nested p3e TOC, and the first one that links the file ends the
                    // search for it.
                    if (this.IsLinked(Path.Combine(d.FullName, "gtoc.pdf"), file))
                    {
                        continue;
                    }
                    // Paths are joined with backslash separators, so these names only resolve on
                    // Windows-style paths under the sequence folder.
                    if (this.IsLinked(Path.Combine(d.FullName, "p1\\p1-toc.pdf"), file))
                    {
                        continue;
                    }
                    if (this.IsLinked(Path.Combine(d.FullName, "p2\\p2-toc.pdf"), file))
                        continue;
                    if (this.IsLinked(Path.Combine(d.FullName, "p3\\p3-toc.pdf"), file))
                        continue;
                    if (this.IsLinked(Path.Combine(d.FullName, "p3\\3e-gmo\\p3e-toc.pdf"), file))
                        continue;
                    if (this.IsLinked(Path.Combine(d.FullName, "p4\\p4-toc.pdf"), file))
                        continue;
                    if (this.IsLinked(Path.Combine(d.FullName, "p5\\p5-toc.pdf"), file))
                        continue;
                    if (this.IsLinked(Path.Combine(d.FullName, "p6\\p6-toc.pdf"), file))
                        continue;

                    // Set when any TOC recorded by the CTD check links the file; stays false when
                    // that list is empty.
                    bool linked = false;
                    // if not found check all m2-toc.pdf / m3-toc.pdf too
                    foreach (string tocFile in _runtimeData.Get<string>("r_m2_m3_tocsies","").Split('|'))
                    {
                        // Splitting an empty string yields one empty entry, so "" becomes [""] and
                        // is skipped, while "a.pdf|b.pdf" becomes two entries that are both tried.
                        if (string.IsNullOrEmpty(tocFile)) { continue; }
                        if (this.IsLinked(tocFile, file))
                        {
                            linked = true;
                            break;
                        }
                    }

                    // A file reaches the finding below only after every fixed TOC and every
                    // recorded m2/m3 TOC has failed to link it.
                    if (linked) { continue; }
                    
                    // The message is the localized missing-link text with the unreached file path
                    // appended.
                    Extension.FindingPDF(activity, actionParamsIndex, strTocFile, strTocFile, false, (I18N.AddWrapper("i18n_txt_rpt_pdf_missing_link_to") + file));
                }
            }
            else // TOC is present then check based on table of contents file 
            {
                // isrPath is the folder scanned for files; tocIASPath is the base for resolving
                // hyperlink targets and differs from it only after the gtoc fallback below.
                string isrPath = Path.GetDirectoryName(strTocFile);
                string tocIASPath = Path.GetDirectoryName(strTocFile);
                // A missing TOC folder ends the check silently, with no finding.
                if (!Directory.Exists(isrPath))
                    return;

                // flag stays true only when the configured TOC exists; false suppresses the
                // missing-link findings at the end, but the add-info checks still run.
                bool flag = true;
                if (!File.Exists(strTocFile))
                {
                    // Falls back to gtoc.pdf in the application path, so links are read from that
                    // file while files are still enumerated from the original folder.
                    strTocFile = Path.Combine(Extension.GetVariable<string>("r_app_path"), "gtoc.pdf");
                    tocIASPath = Path.GetDirectoryName(strTocFile);
                    flag = false;
                }

                // For C:\seq\p3\p3-toc.pdf this gives C:\seq\p3\3e-gmo\p3e-toc.pdf; its links are
                // merged in only when the TOC path contains "p3-toc".
                string p3E3ToC = Path.Combine(Path.GetDirectoryName(strTocFile), @"3e-gmo\p3e-toc.pdf");

                List<LinkInfo> hyperlinks3E3 = new List<LinkInfo>();
                List<LinkInfo> hyperlinks;
                // Cache hit: no PDF is opened and the stored list is used directly.
                if (this._listHyperlinks.ContainsKey(strTocFile))
                {
                    // hyperlinks refers to the very list object stored in the cache, so the Add
                    // calls below change the cached entry itself.
                    hyperlinks = this._listHyperlinks[strTocFile];

                    // Contains is a case-sensitive substring test on the whole path, so P3-TOC.pdf
                    // would not pick up the nested TOC's links.
                    if (this._listHyperlinks.ContainsKey(p3E3ToC) && strTocFile.Contains("p3-toc"))
                    {
                        foreach (LinkInfo linkinfo1 in this._listHyperlinks[p3E3ToC])
                        {
                            try
                            {
                                hyperlinks.Add(linkinfo1);
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                else
                {
                    // Cache miss: the list is filled by GetHyperlinks and then written to the
                    // cache even if loading failed part way.
                    hyperlinks = new List<LinkInfo>();
                    // Try loading it as regular pdf document
                    bool isMaybePDFiumNeeded = true;
                    try
                    {
                        // LoadPDFDocument returns an object that is null, the string "file not
                        // found", a PDFEx, or a YAPP document; each case is handled in that order
                        // below.
                        var fileObject = this.LoadPDFDocument(strTocFile, modParams, ref isMaybePDFiumNeeded, true);
                        // null or "file not found" ends the whole check without a finding and
                        // without caching anything.
                        if (fileObject == null) { return; }
                        if (fileObject is string && (fileObject as string).Equals("file not found"))
                        {
                            return;
                        }

                        // A PDFEx result hands the entire check to the pdfium extension and
                        // returns, so nothing below runs for this activity.
                        if (fileObject is PDFEx)
                        {
                            // PDFium attempt
                            _pdfiumExtension.pdfium_Check_VNeeS_011(activity, modParams);
                            return;
                        }
                        
                        // Any other return type makes this cast throw, which lands in the outer
                        // catch and is reported as a file that cannot be loaded.
                        YAPP.PDIDocument pdfDocument = (YAPP.PDIDocument)fileObject;

                        try
                        {
                            // Fills hyperlinks through the ref argument; LinkType.notset and the
                            // two false flags are passed as they are used throughout this file.
                            this.GetHyperlinks(pdfDocument, strTocFile, LinkType.notset, false, false, ref hyperlinks, boolProcessMultiActions, boolIncludeEncryptedDocs, caseSensitive);
                            // The nested TOC is only read when the path names p3-toc and the
                            // 3e-gmo file actually exists.
                            if (strTocFile.Contains("p3-toc") && File.Exists(p3E3ToC))
                            {
                                try
                                {
                                    // Its links go to a separate list first, so that they can also
                                    // be cached under their own path.
                                    var pdfDocumentE3 = this.TryLoadPDF(p3E3ToC);
                                    this.GetHyperlinks(pdfDocumentE3, p3E3ToC, LinkType.notset, false, false, ref hyperlinks3E3, boolProcessMultiActions, boolIncludeEncryptedDocs, caseSensitive);
                                }
                                catch (Exception ex3E3)
                                {
                                    // fallback to pdfium
                                    if (this.Extension.GetVariable<bool>("r_pdf_use_pdfium_fallback"))
                                    {
                                        // Pdfium fallback for the nested TOC only, used when
                                        // r_pdf_use_pdfium_fallback is set; the bookmark count it
                                        // returns is not used here.
                                        var pdfDocumentE3 = this.pdfium_TryLoadPDF(p3E3ToC, modParams);
                                        int numBookmarks = 0;
                                        _pdfiumExtension.pdfium_ProcessHyperlinks(p3E3ToC, pdfDocumentE3, false, ref hyperlinks3E3, ref numBookmarks, boolProcessMultiActions, caseSensitive);
                                    }
                                    else
                                    {
                                        // Without the fallback setting, the error is rethrown to
                                        // the catch below and reported as a hyperlink failure of
                                        // the main TOC.
                                        throw ex3E3;
                                    }
                                }

                                // Appends the nested TOC's links to the main list, so its targets
                                // count as links from the main TOC.
                                foreach (LinkInfo linkinfo2 in hyperlinks3E3)
                                {
                                    try
                                    {
                                        hyperlinks.Add(linkinfo2);
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                            // A hyperlink failure is reported and logged, but the document is
                            // still closed and the partial list is still cached and checked.
                            this.Extension.FindingPDF(activity, actionParamsIndex, strTocFile, I18N.AddWrapper("i18n_txt_rpt_pdf_could_not_get_hyperlinks"), true, strTocFile);
                            Logger.Error(handler => handler("Could not process hyperlinks from {0}", strTocFile), ex);
                        }

                        try
                        {
                            // Closing is wrapped separately so a close error neither produces a
                            // finding nor skips caching.
                            pdfDocument.Close();
                        }
                        catch
                        {
                        }
                    }
                    catch (Exception ex)
                    {
                        // Covers load errors and the failed cast; the empty or partial list is
                        // still cached below.
                        this.Extension.FindingPDF(activity, actionParamsIndex, strTocFile, I18N.AddWrapper("i18n_rpt_cannot_load_file"), true, strTocFile);
                        Logger.Error(string.Format("Could not load {0}", strTocFile), ex);
                    }

                    // Because hyperlinks already holds the merged nested links, the main TOC's
                    // cache entry includes them as well.
                    if (hyperlinks != null)
                    {
                        foreach (LinkInfo info in hyperlinks)
                        {
                            this.UpdateCachedHyperlinkList(strTocFile, info);
                        }
                    }
                    // The nested TOC also gets its own cache entry, so a later cache hit can merge
                    // it again.
                    if (hyperlinks3E3 != null)
                    {
                        foreach (LinkInfo info in hyperlinks3E3)
                        {
                            this.UpdateCachedHyperlinkList(p3E3ToC, info);
                        }
                    }
                }


                // Bookmarks follow the same cache-or-load pattern, and on a miss the TOC is opened
                // a second time.
                List<LinkInfo> bookmarks3E3 = new List<LinkInfo>();
                List<LinkInfo> bookmarks;
                if (this._listBookmarks.ContainsKey(strTocFile))
                {
                    bookmarks = this._listBookmarks[strTocFile];

                    if (this._listBookmarks.ContainsKey(p3E3ToC) && strTocFile.Contains("p3-toc"))
                    {
                        foreach (LinkInfo bookmark in this._listBookmarks[p3E3ToC])
                        {
                            try
                            {
                                bookmarks.Add(bookmark);
                            }
                            catch
                            {
                            }
                        }
                    }
                }
                else
                {
                    bookmarks = new List<LinkInfo>();
                    // Try loading it as regular pdf document
                    bool isMaybePDFiumNeeded = true;
                    try
                    {
                        var fileObject = this.LoadPDFDocument(strTocFile, modParams, ref isMaybePDFiumNeeded, true);
                        // A null or missing file at this stage also returns early, after the
                        // hyperlinks have already been cached.
                        if (fileObject == null) { return; }
                        if (fileObject is string && (fileObject as string).Equals("file not found"))
                        {
                            return;
                        }

                        // Delegation here happens after the hyperlinks have been cached, so the
                        // pdfium check may find them already stored.
                        if (fileObject is PDFEx)
                        {
                            // PDFium attempt
                            _pdfiumExtension.pdfium_Check_VNeeS_011(activity, modParams);
                            return;
                        }
                        YAPP.PDIDocument pdfDocument = (YAPP.PDIDocument)fileObject;

                        try
                        {
                            // Note the argument order: the path comes before the document, unlike
                            // GetHyperlinks.
                            this.GetBookmarks(strTocFile, pdfDocument, LinkType.notset, false, false, ref bookmarks, boolProcessMultiActions, boolIncludeEncryptedDocs, caseSensitive);
                            if (strTocFile.Contains("p3-toc") && File.Exists(p3E3ToC))
                            {
                                try
                                {
                                    var pdfDocumentE3 = this.TryLoadPDF(p3E3ToC);
                                    this.GetBookmarks(p3E3ToC, pdfDocumentE3, LinkType.notset, false, false, ref bookmarks3E3, boolProcessMultiActions, boolIncludeEncryptedDocs, caseSensitive);
                                }
                                catch (Exception ex3E3)
                                {
                                    // fallback to pdfium
                                    if (this.Extension.GetVariable<bool>("r_pdf_use_pdfium_fallback"))
                                    {
                                        var pdfDocumentE3 = this.pdfium_TryLoadPDF(p3E3ToC, modParams);
                                        int numBookmarks = 0;
                                        // Pdfium fallback for the nested TOC's bookmarks, again
                                        // only when r_pdf_use_pdfium_fallback is set.
                                        this._pdfiumExtension.pdfium_ProcessBookmarks(p3E3ToC, pdfDocumentE3, false, ref bookmarks3E3, 0, ref numBookmarks, boolProcessMultiActions, "", caseSensitive, null);
                                    }
                                    else
                                    {
                                        // Rethrown to the catch below and reported as a bookmark
                                        // failure of the main TOC.
                                        throw ex3E3;
                                    }
                                }

                                foreach (LinkInfo bookmark in bookmarks3E3)
                                {
                                    try
                                    {
                                        bookmarks.Add(bookmark);
                                    }
                                    catch
                                    {
                                    }
                                }
                            }

                        }
                        catch (Exception ex)
                        {
                            // Reported and logged; the document is still closed and the partial
                            // bookmark list is still used.
                            this.Extension.FindingPDF(activity, actionParamsIndex, strTocFile, I18N.AddWrapper("i18n_txt_rpt_pdf_could_not_get_bookmarks"), true, strTocFile);
                            Logger.Error(handler => handler("Could not process bookmarks from {0}", strTocFile), ex);
                        }

                        try
                        {
                            pdfDocument.Close();
                        }
                        catch
                        {
                        }
                    }
                    catch (Exception ex)
                    {
                        // A load failure leaves bookmarks empty, so only hyperlinks can mark files
                        // as reached.
                        this.Extension.FindingPDF(activity, actionParamsIndex, strTocFile, I18N.AddWrapper("i18n_rpt_cannot_load_file"), true, strTocFile);
                        Logger.Error(handler => handler("Could not load {0}", strTocFile), ex);
                    }
                    if (bookmarks != null)
                    {
                        foreach (LinkInfo info in bookmarks)
                        {
                            this.UpdateCachedBookmarkList(strTocFile, info);
                        }
                    }
                    if (bookmarks3E3 != null)
                    {
                        foreach (LinkInfo info in bookmarks3E3)
                        {
                            this.UpdateCachedBookmarkList(p3E3ToC, info);
                        }
                    }
                }
                // Both separators are tested, so targets such as "../add-info/x.pdf" and
                // "..\add-info\x.pdf" both match; each matching link gives one finding.
                foreach (LinkInfo linkInfo in hyperlinks)
                {
                    if ((linkInfo.TargetFile.ToLower().Contains("/add-info/".ToLower()) || linkInfo.TargetFile.ToLower().Contains("\\add-info\\".ToLower())) & boolForbidLinksToAddInfo)
                    {
                        this.Extension.FindingPDF(activity, actionParamsIndex, strTocFile, Path.GetFileName(strTocFile) + " - should not have a link or bookmark to files in add-info", true, linkInfo.TargetFile);
                    }
                }
                // The same add-info rule is applied to bookmarks, so a target that is both linked
                // and bookmarked is reported twice.
                foreach (LinkInfo linkInfo in bookmarks)
                {
                    if ((linkInfo.TargetFile.ToLower().Contains("/add-info/".ToLower()) || linkInfo.TargetFile.ToLower().Contains("\\add-info\\".ToLower())) & boolForbidLinksToAddInfo)
                    {
                        this.Extension.FindingPDF(activity, actionParamsIndex, strTocFile, Path.GetFileName(strTocFile) + " - should not have a link or bookmark to files in add-info", true, linkInfo.TargetFile);
                    }
                }
                DirectoryInfo d = new DirectoryInfo(isrPath);
                int num2 = 0;
                List<string> stringList = new List<string>();
                // The files are collected into a list first so that the total count is known for
                // progress reporting.
                stringList.AddRange(IO.EnumerateFiles(isrPath, "*.*", System.IO.SearchOption.AllDirectories, null));
                foreach (string file in stringList)
                {
                    try
                    {
                        // For isrPath C:\seq\p1 and TOC C:\seq\p1\p1-toc.pdf the label is
                        // "\p1-toc.pdf:" followed by the file name, with the position counting up
                        // from 0 against the file total.
                        activity.ReportProgress(strTocFile.Replace(isrPath, "") + ":" + Path.GetFileName(file), (double)num2++, (double)stringList.Count);
                    }
                    catch
                    {
                    }
                    // Set when any hyperlink, or failing that any bookmark, resolves to this file.
                    bool flag2 = false;
                    foreach (LinkInfo linkInfo in hyperlinks)
                    {
                        // Only links with the iseq flag are considered; any that also carry idoc
                        // or rooted, or have no target file, are ignored.
                        if ((linkInfo.LinkType & LinkType.iseq) == LinkType.iseq)
                        {
                            if ((linkInfo.LinkType & LinkType.idoc) == LinkType.idoc)
                                continue;
                            if ((linkInfo.LinkType & LinkType.rooted) == LinkType.rooted)
                                continue;
                            if (string.IsNullOrEmpty(linkInfo.TargetFile))
                                continue;
                            // Each target is resolved twice with BuildFullPath, against the TOC
                            // folder and against its 3e-gmo subfolder, so merged links written
                            // relative to the nested TOC can still match; the comparison is
                            // case-insensitive.
                            string str5 = Extension.BuildFullPath(tocIASPath, linkInfo.TargetFile).ToLower();
                            string str6 = Extension.BuildFullPath(Path.Combine(tocIASPath, "3e-gmo"), linkInfo.TargetFile).ToLower();
                            if (str5.Equals(file.ToLower()) || str6.Equals(file.ToLower()))
                                flag2 = true;
                        }
                    }
                    // Bookmarks are only consulted when no hyperlink reached the file.
                    if (!flag2)
                    {
                        foreach (LinkInfo linkInfo in bookmarks)
                        {
                            if ((linkInfo.LinkType & LinkType.iseq) == LinkType.iseq)
                            {
                                if ((linkInfo.LinkType & LinkType.idoc) == LinkType.idoc)
                                    continue;
                                if ((linkInfo.LinkType & LinkType.rooted) == LinkType.rooted)
                                    continue;
                                if (string.IsNullOrEmpty(linkInfo.TargetFile))
                                    continue;
                                // Bookmark targets are resolved against isrPath, while hyperlinks
                                // use tocIASPath; the two differ only after the gtoc fallback.
                                string str5 = Extension.BuildFullPath(isrPath, linkInfo.TargetFile).ToLower();
                                string str6 = Extension.BuildFullPath(Path.Combine(tocIASPath, "3e-gmo"), linkInfo.TargetFile).ToLower();
                                if (str5.Equals(file.ToLower()) || str6.Equals(file.ToLower()))
                                    flag2 = true;
                            }
                        }
                    }
                    
                    // A finding needs no match, a TOC that really existed, and a file that is not
                    // itself one of the known TOC files; m2-toc and m3-toc are exempt in any
                    // folder.
                    if (!flag2 && flag && !file.EndsWith(@"\gtoc.pdf", StringComparison.InvariantCultureIgnoreCase)
                        && !file.EndsWith(@"p1\p1-toc.pdf", StringComparison.InvariantCultureIgnoreCase) 
                        && !file.EndsWith(@"p2\p2-toc.pdf", StringComparison.InvariantCultureIgnoreCase) 
                        && !file.EndsWith(@"p3\p3-toc.pdf", StringComparison.InvariantCultureIgnoreCase) 
                        && !file.EndsWith(@"p3\3e-gmo\p3e-toc.pdf", StringComparison.InvariantCultureIgnoreCase)
                        && !file.EndsWith(@"p4\p4-toc.pdf", StringComparison.InvariantCultureIgnoreCase)
                        && !file.EndsWith(@"p5\p5-toc.pdf", StringComparison.InvariantCultureIgnoreCase)
                        && !file.EndsWith(@"\m2-toc.pdf", StringComparison.InvariantCultureIgnoreCase)
                        && !file.EndsWith(@"\m3-toc.pdf", StringComparison.InvariantCultureIgnoreCase)
                        && !file.EndsWith(@"p6\p6-toc.pdf", StringComparison.InvariantCultureIgnoreCase)
                        )
                        this.Extension.FindingPDF(activity, actionParamsIndex, strTocFile, strTocFile, false, (I18N.AddWrapper("i18n_txt_rpt_pdf_missing_link_to") + file));
                }
            }
        }

        /// <summary>
        /// Runs the link-coverage check once for every file under the application path whose name
        /// matches toc_file. Each match is recorded in r_m2_m3_tocsies for Check_VNeeS_011's folder
        /// scan.
        /// </summary>
        [Export("MethodExport")]
        [WorkflowExtensionExport(Id = "{131A78DC-9044-4DE7-99F3-3453001ED189}", Category = "PDF", Subject = "Tables of Contents", Check = "Module TOC references (VNeeS_011 2.4, CTD sections)", Parameters = "toc_file,ignore_file_list,forbid_links_to_add_info,include_encrypted", LicKey = "PDF")]
        public void Check_VNeeS_011_CTD(IWorkflowActivity activity, Dictionary<string, ActionParam> modParams)
        {
            int actionParamsIndex = this.Extension.GetActionParamsIndex(activity, modParams);
            Dictionary<string, ActionParam> actionParameters = activity.Implementations[actionParamsIndex].ActionParameters;
            var strTocFile = this.Extension.GetParamResolved("toc_file", actionParameters, modParams);
            string param1 = this.Extension.GetParam("ignore_file_list", actionParameters, modParams);
            var boolForbidLinksToAddInfo = Misc.BoolFromString(this.Extension.GetParamResolved("forbid_links_to_add_info", actionParameters, modParams, false, "false"));
            var boolIncludeEncryptedDocs = Misc.BoolFromString(this.Extension.GetParam("include_encrypted", actionParameters, modParams, "false"));
            var boolProcessMultiActions = Misc.BoolFromString(this.Extension.GetParam("process_multi_actions", actionParameters, modParams, "false"));
            var caseSensitive = this.Extension.GetParamResolved("case_sensitive", actionParameters, modParams);

            // toc_file is used as a search pattern, so "m2-toc.pdf" finds every copy in any
            // subfolder and a wildcard pattern can match several names.
            string[] tocFilesList = Directory.GetFiles(this._runtimeData.Get<string>("r_app_path"), strTocFile, SearchOption.AllDirectories);

            for (int index = 0; index < tocFilesList.Length; index++)
            {
                string tocFile = tocFilesList[index];
                string isrPath = Path.GetDirectoryName(tocFile);
                string tocIASPath = Path.GetDirectoryName(tocFile);

                // Each match is recorded before it is loaded, so even a TOC that fails to open is
                // later tried by the folder scan.
                var tocsies = this._runtimeData.Get<string>("r_m2_m3_tocsies", "");
                // Entries are joined with "|": "" becomes "C:\a\m2-toc.pdf", and a second match
                // gives "C:\a\m2-toc.pdf|C:\b\m2-toc.pdf".
                if (!string.IsNullOrEmpty(tocsies)) tocsies += "|";
                tocsies += tocFile;
                this._runtimeData.Set<string>("r_m2_m3_tocsies", tocsies);

                // break ends the loop over all matches, not only this one.
                if (!Directory.Exists(isrPath))
                    break;


                List<LinkInfo> hyperlinks;
                // A cache hit reuses the stored list with no 3e-gmo merging, which the CTD check
                // does not do.
                if (this._listHyperlinks.ContainsKey(tocFile))
                {
                    hyperlinks = this._listHyperlinks[tocFile];
                }
                else
                {
                    hyperlinks = new List<LinkInfo>();
                    // Try loading it as regular pdf document
                    bool isMaybePDFiumNeeded = true;
                    try
                    {
                        var fileObject = this.LoadPDFDocument(tocFile, modParams, ref isMaybePDFiumNeeded, true);
                        // A load failure skips this match and moves on to the next one.
                        if (fileObject == null) { continue; }
                        if (fileObject is string && (fileObject as string).Equals("file not found"))
                        {
                            continue;
                        }

                        // A PDFEx result hands the check to the pdfium CTD check, and the break
                        // stops processing any further matches here.
                        if (fileObject is PDFEx)
                        {
                            // PDFium attempt
                            _pdfiumExtension.pdfium_Check_VNeeS_011_CTD(activity, modParams);
                            break;
                        }

                        YAPP.PDIDocument pdfDocument = (YAPP.PDIDocument)fileObject;

                        try
                        {
                            // A hyperlink failure is reported for this match only; the loop
                            // continues with its bookmarks.
                            this.GetHyperlinks(pdfDocument, tocFile, LinkType.notset, false, false, ref hyperlinks, boolProcessMultiActions, boolIncludeEncryptedDocs, caseSensitive);
                        }
                        catch (Exception ex)
                        {
                            this.Extension.FindingPDF(activity, actionParamsIndex, tocFile, I18N.AddWrapper("i18n_txt_rpt_pdf_could_not_get_hyperlinks"), true, tocFile);
                            Logger.Error(handler => handler("Could not process hyperlinks from {0}", tocFile), ex);
                        }

                        try
                        {
                            pdfDocument.Close();
                        }
                        catch
                        {
                        }
                    }
                    catch (Exception ex)
                    {
                        this.Extension.FindingPDF(activity, actionParamsIndex, tocFile, I18N.AddWrapper("i18n_rpt_cannot_load_file"), true, tocFile);
                        Logger.Error(handler => handler("Could not load {0}", tocFile), ex);
                    }
                    // The list is cached under this match's path even when extraction failed part
                    // way.
                    if (hyperlinks != null)
                    {
                        foreach (LinkInfo info in hyperlinks)
                        {
                            this.UpdateCachedHyperlinkList(tocFile, info);
                        }
                    }
                }
                List<LinkInfo> bookmarks;
                if (this._listBookmarks.ContainsKey(tocFile))
                {
                    bookmarks = this._listBookmarks[tocFile];
                }
                else
                {
                    bookmarks = new List<LinkInfo>();
                    // Try loading it as regular pdf document
                    bool isMaybePDFiumNeeded = true;

                    try
                    {
                        var fileObject = this.LoadPDFDocument(tocFile, modParams, ref isMaybePDFiumNeeded, true);
                        // Skipping at this stage leaves out the add-info and missing-link checks
                        // for this match, although its hyperlinks were already cached.
                        if (fileObject == null) { continue; }
                        if (fileObject is string && (fileObject as string).Equals("file not found"))
                        {
                            continue;
                        }

                        if (fileObject is PDFEx)
                        {
                            // PDFium attempt
                            _pdfiumExtension.pdfium_Check_VNeeS_011_CTD(activity, modParams);
                            break;
                        }
                        YAPP.PDIDocument pdfDocument = (YAPP.PDIDocument)fileObject;

                        try
                        {
                            // Fills bookmarks through the ref argument; a failure is reported and
                            // the match is still checked with the partial lists.
                            this.GetBookmarks(tocFile, pdfDocument, LinkType.notset, false, false, ref bookmarks, boolProcessMultiActions, boolIncludeEncryptedDocs, caseSensitive);
                        }
                        catch (Exception ex)
                        {
                            this.Extension.FindingPDF(activity, actionParamsIndex, tocFile, I18N.AddWrapper("i18n_txt_rpt_pdf_could_not_get_bookmarks"), true, tocFile);
                            Logger.Error(handler => handler("Could not process bookmarks from {0}", tocFile), ex);
                        }

                        try
                        {
                            pdfDocument.Close();
                        }
                        catch
                        {
                        }
                    }
                    catch (Exception ex)
                    {
                        // A load failure leaves the bookmark list empty, so only hyperlinks can
                        // mark files as reached for this match.
                        this.Extension.FindingPDF(activity, actionParamsIndex, tocFile, I18N.AddWrapper("i18n_rpt_cannot_load_file"), true, tocFile);
                        Logger.Error(handler => handler("Could not load {0}", tocFile), ex);
                    }
                    if (bookmarks != null)
                    {
                        foreach (LinkInfo info in bookmarks)
                        {
                            this.UpdateCachedBookmarkList(tocFile, info);
                        }
                    }
                }
                // Same add-info rule as the main check, applied separately to each matched TOC.
                foreach (LinkInfo linkInfo in hyperlinks)
                {
                    if ((linkInfo.TargetFile.ToLower().Contains("/add-info/".ToLower()) || linkInfo.TargetFile.ToLower().Contains("\\add-info\\".ToLower())) & boolForbidLinksToAddInfo)
                    {
                        this.Extension.FindingPDF(activity, actionParamsIndex, tocFile, Path.GetFileName(tocFile) + " - should not have a link or bookmark to files in add-info", true, linkInfo.TargetFile);
                    }
                }
                foreach (LinkInfo linkInfo in bookmarks)
                {
                    if ((linkInfo.TargetFile.ToLower().Contains("/add-info/".ToLower()) || linkInfo.TargetFile.ToLower().Contains("\\add-info\\".ToLower())) & boolForbidLinksToAddInfo)
                    {
                        this.Extension.FindingPDF(activity, actionParamsIndex, tocFile, Path.GetFileName(tocFile) + " - should not have a link or bookmark to files in add-info", true, linkInfo.TargetFile);
                    }
                }
                DirectoryInfo d = new DirectoryInfo(isrPath);
                int num2 = 0;
                List<string> stringList = new List<string>();
                // Only the folder of the current match and its subfolders are scanned, so one TOC
                // cannot cover files beside another match.
                stringList.AddRange(IO.EnumerateFiles(isrPath, "*.*", System.IO.SearchOption.AllDirectories, null));
                foreach (string file in stringList)
                {
                    try
                    {
                        // The label is the matched TOC's path with its folder removed, followed by
                        // the current file name.
                        activity.ReportProgress(tocFile.Replace(isrPath, "") + ":" + Path.GetFileName(file), (double)num2++, (double)stringList.Count);
                    }
                    catch
                    {
                    }
                    bool flag2 = false;
                    foreach (LinkInfo linkInfo in hyperlinks)
                    {
                        if ((linkInfo.LinkType & LinkType.iseq) == LinkType.iseq)
                        {
                            if ((linkInfo.LinkType & LinkType.idoc) == LinkType.idoc)
                                continue;
                            if ((linkInfo.LinkType & LinkType.rooted) == LinkType.rooted)
                                continue;
                            if (string.IsNullOrEmpty(linkInfo.TargetFile))
                                continue;
                            // Unlike the main check, targets are resolved only against the TOC's
                            // own folder, with no 3e-gmo retry.
                            string str5 = Extension.BuildFullPath(tocIASPath, linkInfo.TargetFile).ToLower();
                            if (str5.Equals(file.ToLower()))
                                flag2 = true;
                        }
                    }
                    if (!flag2)
                    {
                        foreach (LinkInfo linkInfo in bookmarks)
                        {
                            if ((linkInfo.LinkType & LinkType.iseq) == LinkType.iseq)
                            {
                                if ((linkInfo.LinkType & LinkType.idoc) == LinkType.idoc)
                                    continue;
                                if ((linkInfo.LinkType & LinkType.rooted) == LinkType.rooted)
                                    continue;
                                if (string.IsNullOrEmpty(linkInfo.TargetFile))
                                    continue;
                                // isrPath and tocIASPath are the same folder here, so bookmarks
                                // and hyperlinks resolve identically.
                                string str5 = Extension.BuildFullPath(isrPath, linkInfo.TargetFile).ToLower();
                                if (str5.Equals(file.ToLower()))
                                    flag2 = true;
                            }
                        }
                    }

                    // There is no existence flag here because every match came from the directory
                    // search; only m2-toc and m3-toc files are exempt from the report.
                    if (!flag2
                        && !file.EndsWith(@"\m2-toc.pdf", StringComparison.InvariantCultureIgnoreCase)
                        && !file.EndsWith(@"\m3-toc.pdf", StringComparison.InvariantCultureIgnoreCase)
                        )
                        this.Extension.FindingPDF(activity, actionParamsIndex, tocFile, tocFile, false, (I18N.AddWrapper("i18n_txt_rpt_pdf_missing_link_to") + file));
                }
            }
        }

        /// <summary>
        /// Decides whether a file path is excluded using a comma-separated list. Entries starting
        /// with "RegEx:" or "[regex]" are regular expressions; any other entry is a
        /// case-insensitive substring. Entries are not trimmed, so a space after a comma becomes
        /// part of the next entry.
        /// </summary>
        private bool IgnoreFile(string file, string ignoreList)
        {
            bool flag = false;
            // An empty or null list never ignores anything.
            if (!string.IsNullOrEmpty(ignoreList))
            {
                try
                {
                    // Splitting on commas means a regular expression cannot contain a comma.
                    string[] strArray = ignoreList.Split(',');
                    System.Text.RegularExpressions.Regex regex;
                    foreach (string strIgnore in strArray)
                    {
                        if (strIgnore.StartsWith("RegEx:"))
                        {
                            // Variables are resolved before the prefix is removed, so
                            // "RegEx:\.xml$" becomes the pattern "\.xml$"; the match is
                            // case-sensitive, but the caller passes a lowered path.
                            regex = new System.Text.RegularExpressions.Regex(this._profileData.ResolveVariables(strIgnore, true).Replace("RegEx:", ""));
                            if (regex.IsMatch(file))
                            { flag = true; break; }
                        }
                        else if (strIgnore.StartsWith("[regex]"))
                        {
                            // Same as the RegEx: form, with the "[regex]" prefix removed instead.
                            regex = new System.Text.RegularExpressions.Regex(this._profileData.ResolveVariables(strIgnore, true).Replace("[regex]", ""));
                            if (regex.IsMatch(file))
                            { flag = true; break; }
                        }
                        else
                        {
                            // Substring test on lowered text, so the entry "Thumbs.db" matches
                            // "c:\seq\m1\thumbs.db".
                            if (file.ToLower().Contains(strIgnore.ToLower()))
                            { flag = true; break; }
                        }
                    }
                }
                catch
                {
                }
            }
            // Any exception, such as an invalid pattern, is swallowed; it can only occur before a
            // match, so the result is false and later entries are not tried.
            return flag;
        }
    }
}
