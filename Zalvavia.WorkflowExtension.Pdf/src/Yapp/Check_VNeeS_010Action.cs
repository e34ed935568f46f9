
/*
 * Checks the main table-of-contents PDF of a submission folder in Yapp mode. It reads the PDF's
 * hyperlinks and bookmarks through PDFium and reports findings about their targets. Execute loads
 * the TOC file once and gives the open document to both the hyperlink reader and the bookmark
 * reader. It hands the work to the inherited check when the context says PDFium should fall back.
 * When module TOC files exist under the folder, it checks that each one is referenced and,
 * optionally, that nothing else is; otherwise it checks that every file in the folder tree is the
 * target of a link or bookmark, apart from gtoc.pdf, add-info content and ignored files.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Pdf.Yapp
{
    /// <summary>
    /// Yapp variant of the VNeeS 010 check; it uses the base constructor unchanged and calls the
    /// base Execute only on the PDFium fallback path.
    /// </summary>
    public class Check_VNeeS_010Action : Zalvavia.Workflow.Extension.Pdf.Check_VNeeS_010Action
    {
        protected override CompatMode _compatMode => CompatMode.Yapp;

        public Check_VNeeS_010Action(IWorkflowEngine engine,
            IBackboneManager backboneManager,
            IPdfWorkflowContext context,
            ILogger<Check_VNeeS_010Action> logger)
            : base(engine, backboneManager, context, logger)
        {
        }

        /// <summary>
        /// Ties this action to the Check_VNeeS_010 entry of ActionIds.
        /// </summary>
        public override string Id => ActionIds.Check_VNeeS_010.ToString();

        public override string Category => "PDF";

        public override void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            var tocFile = parameters.GetParameterResolved("toc_file", false);
            // Boolean parameters default to the string "false" when absent and are converted by
            // the engine's BoolFromString.
            var strict_nees_mode = _engine.BoolFromString(parameters.GetParameterResolved("strict_nees_mode", false, "false"));
            var ignoreFileList = parameters.GetParameter("ignore_file_list", string.Empty);
            var forbidLinksToAddInfo = _engine.BoolFromString(parameters.GetParameterResolved("forbid_links_to_add_info", false, "false"));
            var processMultiAction = _engine.BoolFromString(parameters.GetParameterResolved("process_multi_actions", false, "false"));
            var caseSensitive = parameters.GetParameterResolved("case_sensitive", false, string.Empty);
            var hideFindings = _engine.BoolFromString(parameters.GetParameterResolved("hide_findings", false, "false"));
            // When the engine lacks include_encrypted support, encrypted entries are always
            // included; otherwise the parameter decides, defaulting to false.
            var includeEncrypted = WorkflowEngineExtensions.IncludeEncryptedCompatible(_engine) ? _engine.BoolFromString(parameters.GetParameter("include_encrypted", "false")) : true;
            // A missing TOC file ends the check silently, with no finding and no log entry.
            if (!File.Exists(tocFile))
            {
                return;
            }
            Zalvavia.PDFiumCore.PdfDocument pdfDoc;
            try
            {
                // A load failure is only logged, not reported, so an unreadable TOC produces no
                // findings from this action.
                pdfDoc = Zalvavia.PDFiumCore.PdfDocument.Load(_pdfium, tocFile, null);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
                return;
            }
            // check special conditions for encrypted PDF files that indicate PDFium problems with that file, it should fall back if so
            if (_context.PdfiumFallbackApplicable(pdfDoc, false))
            {
                // Disposed explicitly here because the using declaration below has not yet taken
                // ownership on this path.
                pdfDoc.Dispose();
                base.Execute(action, parameters);
                return;
            }
            // From here the using declaration owns the document and disposes it on every return,
            // including the early returns after a failed hyperlink or bookmark read.
            using var _ = pdfDoc;

            var folder = new FileInfo(tocFile).DirectoryName;

            // Candidate module TOCs are p1/p1-toc.pdf to p6/p6-toc.pdf, p3/3e-gmo/p3e-toc.pdf, and
            // m2-toc.pdf and m3-toc.pdf in each direct subfolder whose name doesn't end in
            // add-info. Only existing files are kept; for example, folders p1 and x-add-info
            // holding only p1/p1-toc.pdf yield a set of one.
            var modTocs = new HashSet<string>(Enumerable.Range(1, 6).Select(i => Path.Combine(folder, $"p{i}", $"p{i}-toc.pdf")).Concat(new[] { Path.Combine(folder, "p3", "3e-gmo", "p3e-toc.pdf") }).Concat(new DirectoryInfo(folder).EnumerateDirectories()
                                            .Where(subdir => !subdir.Name.EndsWith("add-info", StringComparison.InvariantCultureIgnoreCase))
                                            .SelectMany(subdir => new string[] { Path.Combine(subdir.FullName, "m2-toc.pdf"), Path.Combine(subdir.FullName, "m3-toc.pdf") })).Where(File.Exists));
            IEnumerable<LinkInfo> links;
            try
            {
                // Hyperlinks and bookmarks are read from the same open document; a failure in
                // either is reported as a finding on the TOC and stops the check, so no partial
                // results are reported.
                links = _context.YappGetHyperlinks(tocFile, pdfDoc, processMultiAction, caseSensitive, false, false, includeEncrypted, _logger);
            }
            catch (Exception ex)
            {
                _engine.Reporting.AddFindingPdf(action, tocFile, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_could_not_get_hyperlinks"), true, tocFile);
                _logger.LogError(ex, "Could not process hyperlinks from {0}", tocFile);
                return;
            }
            IEnumerable<LinkInfo> bookmarks;
            try
            {
                bookmarks = _context.YappGetBookmarks(tocFile, pdfDoc, processMultiAction, caseSensitive, false, false, includeEncrypted, _logger);
            }
            catch (Exception ex)
            {
                _engine.Reporting.AddFindingPdf(action, tocFile, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_could_not_get_bookmarks"), true, tocFile);
                _logger.LogError(ex, "Could not process bookmarks from {0}", tocFile);
                return;
            }
            // With at least one module TOC present, the folder is checked as a modular layout;
            // otherwise every file must be reachable from this TOC.
            if (modTocs.Any())
            {
                // Both dictionaries group entries by target path and keep any entry that has a
                // target file without filtering on link type, so broken and corrupt entries stay
                // available for the reports below.
                var links_dict = Common.GetLinkDictionary(_backboneManager, links, Path.GetDirectoryName(tocFile), null, info => !string.IsNullOrEmpty(info.TargetFile));
                var bookmarks_dict = Common.GetLinkDictionary(_backboneManager, bookmarks, Path.GetDirectoryName(tocFile), null, info => !string.IsNullOrEmpty(info.TargetFile));
                // only report findings if hide_findings is false
                if (!hideFindings)
                {
                    #region entries that are broken or corrupt
                    // An entry is reported when either the broken or the corrupt flag is set; an
                    // entry with both flags is still reported once.
                    foreach (var link in links_dict.SelectMany(kvp => kvp.Value).Where(info => info.LinkType.HasFlag(LinkType.broken) || info.LinkType.HasFlag(LinkType.corrupt)))
                    {
                        _engine.ReportBrokenLink(action, link, tocFile);
                    }
                    foreach (var bookmark in bookmarks_dict.SelectMany(kvp => kvp.Value).Where(info => info.LinkType.HasFlag(LinkType.broken) || info.LinkType.HasFlag(LinkType.corrupt)))
                    {
                        _engine.ReportBrokenBookmark(action, bookmark, tocFile);
                    }
                    #endregion
                    #region entries in add-info
                    if (forbidLinksToAddInfo)
                    {
                        // The whole key path is split here, so a directory named add-info anywhere
                        // in it, even above the folder, triggers a finding, one per entry rather
                        // than one per target.
                        foreach (var link in links_dict.Where(kvp => kvp.Key.Split(Path.DirectorySeparatorChar).Contains("add-info", StringComparer.InvariantCultureIgnoreCase)).SelectMany(kvp => kvp.Value))
                        {
                            _engine.Reporting.AddFindingPdf(action, tocFile, Path.GetFileName(tocFile), true, "Found link pointing to document in add-info (which is not allowed): " + link.TargetFile);
                        }
                        foreach (var bookmark in bookmarks_dict.Where(kvp => kvp.Key.Split(Path.DirectorySeparatorChar).Contains("add-info", StringComparer.InvariantCultureIgnoreCase)).SelectMany(kvp => kvp.Value))
                        {
                            _engine.Reporting.AddFindingPdf(action, tocFile, Path.GetFileName(tocFile), true, "Found bookmark pointing to document in add-info (which is not allowed): " + bookmark.TargetFile);
                        }
                    }
                    #endregion
                    #region Links and bookmarks not allowed
                    if (strict_nees_mode)
                    {
                        // A target is unexpected only when it neither ends in -toc.pdf nor is a
                        // module TOC; for example, p1/doc.pdf is reported while other/x-toc.pdf is
                        // not.
                        foreach (var link in links_dict.Where(kvp => !kvp.Key.EndsWith("-toc.pdf", StringComparison.InvariantCultureIgnoreCase) && !modTocs.Contains(kvp.Key)))
                        {
                            _engine.Reporting.AddFindingPdf(action, tocFile, _engine.Localization.AddWrapper("i18n_txt_rpt_issues_found"), false, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_unexpected_link_in_vnees_main_toc") + Path.GetRelativePath(folder, link.Key));
                        }
                        foreach (var bookmark in bookmarks_dict.Where(kvp => !kvp.Key.EndsWith("-toc.pdf", StringComparison.InvariantCultureIgnoreCase) && !modTocs.Contains(kvp.Key)))
                        {
                            _engine.Reporting.AddFindingPdf(action, tocFile, _engine.Localization.AddWrapper("i18n_txt_rpt_issues_found"), false, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_unexpected_bookmark_in_vnees_main_toc") + Path.GetRelativePath(folder, bookmark.Key));
                        }
                    }
                    #endregion
                    #region missing links for expected module tocs
                    // A module TOC counts as referenced when a link or a bookmark targets it; each
                    // unreferenced one gives one finding with its path relative to the folder.
                    foreach (var unreferencedToc in modTocs.Where(toc => !links_dict.ContainsKey(toc) && !bookmarks_dict.ContainsKey(toc)))
                    {
                        _engine.Reporting.AddFindingPdf(action, tocFile, tocFile, false, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_missing_link_in_vnees_main_toc") + Path.GetRelativePath(folder, unreferencedToc));
                    }
                    #endregion
                }
            }
            else
            {
                // keep only in-sequence links to other files that are not rooted
                var links_dict = Common.GetLinkDictionary(_backboneManager, links, folder, null, info => !string.IsNullOrEmpty(info.TargetFile) && info.LinkType.HasFlag(LinkType.iseq) && !info.LinkType.HasFlag(LinkType.idoc) && !info.LinkType.HasFlag(LinkType.rooted));
                // Bookmarks use the same filter as links, so an out-of-sequence, in-document or
                // rooted entry counts for neither the add-info check nor the coverage check below.
                var bookmarks_dict = Common.GetLinkDictionary(_backboneManager, bookmarks, folder, null, info => !string.IsNullOrEmpty(info.TargetFile) && info.LinkType.HasFlag(LinkType.iseq) && !info.LinkType.HasFlag(LinkType.idoc) && !info.LinkType.HasFlag(LinkType.rooted));
                if (!hideFindings)
                {
                    if (forbidLinksToAddInfo)
                    {
                        #region entries in add-info
                        // Unlike the modular branch, the path is made relative to the folder
                        // before splitting, so only add-info directories below the folder count,
                        // and the target must also exist on disk.
                        foreach (var link in links_dict.Where(kvp => Path.GetRelativePath(folder, kvp.Key).Split(Path.DirectorySeparatorChar).Contains("add-info", StringComparer.InvariantCultureIgnoreCase) && File.Exists(kvp.Key)))
                        {
                            _engine.Reporting.AddFindingPdf(action, Path.GetFileName(tocFile), "gtoc.pdf should not have a link or bookmark to files in add-info", true, link.Key);
                        }
                        foreach (var bookmark in bookmarks_dict.Where(kvp => Path.GetRelativePath(folder, kvp.Key).Split(Path.DirectorySeparatorChar).Contains("add-info", StringComparer.InvariantCultureIgnoreCase) && File.Exists(kvp.Key)))
                        {
                            _engine.Reporting.AddFindingPdf(action, Path.GetFileName(tocFile), "gtoc.pdf should not have a link or bookmark to files in add-info", true, bookmark.Key);
                        }
                        #endregion
                    }
                    #region missing links/bookmarks to all files
                    // Every file under the folder, at any depth and of any type, must be the
                    // target of a filtered link or bookmark; for example, a.pdf reached only
                    // through an out-of-sequence link is still reported as missing.
                    foreach (var file in Zalvavia.Workflow.Common.IO.EnumerateFiles(folder, "*.*", SearchOption.AllDirectories, logger: _logger))
                    {
                        // Ignore the gtoc.pdf file
                        if (file.Equals(Path.Combine(folder, "gtoc.pdf"), StringComparison.InvariantCultureIgnoreCase)) continue;
                        // Decide whether to exclude some files/folders: all files in add-info
                        // folders are filtered out, and with an ignore list the files it names too.
                        if (Path.GetRelativePath(folder, file).Split(Path.DirectorySeparatorChar).Contains("add-info", StringComparer.InvariantCultureIgnoreCase)) continue;
                        // The ignore list is consulted only when it is non-empty.
                        if (!string.IsNullOrEmpty(ignoreFileList) && _engine.IgnoreFile(file, ignoreFileList)) continue;

                        // A file is reported only when neither dictionary has it as a key, giving
                        // one finding per file.
                        if (!links_dict.ContainsKey(file) && !bookmarks_dict.ContainsKey(file))
                        {
                            _engine.Reporting.AddFindingPdf(action, tocFile, tocFile, false, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_missing_link_to") + file);
                        }
                    }
                    #endregion
                }
            }
        }
    }
}
