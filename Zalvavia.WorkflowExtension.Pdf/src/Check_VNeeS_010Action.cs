/*
 * Checks a VNeeS main contents page by loading it with PDFium, reading its hyperlinks and
 * bookmarks, and comparing their targets with files on disk. When module contents pages exist
 * below the page's folder, each must be reached by a link or a bookmark, with optional rules
 * against add-info targets and, in strict mode, against targets that are not contents pages. When
 * none exist, the page is treated as gtoc.pdf and must reach every file of the folder outside
 * add-info folders and the ignore list. The two local functions at the end wrap the reads, and the
 * finally block disposes the document however the try exits.
 */
using Zalvavia.PDFiumCore;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Zalvavia.Workflow.Extension.Pdf
{
    public class Check_VNeeS_010Action : PdfiumAction, IWorkflowExtensionAction
    {
        public IEnumerable<string> Parameters { get; } = new HashSet<string>() { "toc_file", "strict_nees_mode", "ignore_file_list", "forbid_links_to_add_info" };

        #region Constructors and Destructors

        public Check_VNeeS_010Action(IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context, ILogger<Check_VNeeS_010Action> logger)
            : base(engine, backboneManager, context, logger)
        {
        }

        #endregion
        #region Properties

        #region Public

        public virtual string Id => ActionIds.Check_VNeeS_010.ToString();

        public virtual string Category => "PDFIUM";

        public string Subject => @"Tables of Contents";

        public string Name => @"Main TOC references (VNeeS_010 2.3)";

        public string LicenseKey => "PDF";
        #endregion
        #endregion
        #region Methods

        #region Public

        public virtual void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            var tocFile = parameters.GetParameterResolved("toc_file", false);
            var strictNeesMode = _engine.BoolFromString(parameters.GetParameterResolved("strict_nees_mode", false, "false"));
            var ignoreFileList = parameters.GetParameter("ignore_file_list", string.Empty);
            var forbidLinksToAddInfo = _engine.BoolFromString(parameters.GetParameterResolved("forbid_links_to_add_info", false, "false"));
            // process_multi_actions and case_sensitive are passed on to the context's link and
            // bookmark readers.
            var processMultiAction = _engine.BoolFromString(parameters.GetParameterResolved("process_multi_actions", false, "false"));
            var caseSensitive = parameters.GetParameterResolved("case_sensitive", false, string.Empty);
            var hideFindings = _engine.BoolFromString(parameters.GetParameterResolved("hide_findings", false, "false"));
            // A missing toc_file ends the check silently; a load failure below is only logged,
            // with no finding.
            if (!File.Exists(tocFile))
                return;
            // Declared outside the try so the finally block and the local functions, which capture
            // it, can reach it.
            PdfDocument? pdfDoc = null;
            try
            {
                pdfDoc = PdfDocument.Load(_pdfium, tocFile);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
                return;
            }

            try
            {
                var folder = new FileInfo(tocFile).DirectoryName!;
                // The expected module pages are p1/p1-toc.pdf to p6/p6-toc.pdf,
                // p3/3e-gmo/p3e-toc.pdf, and m2-toc.pdf and m3-toc.pdf in each direct subfolder
                // whose name does not end in add-info. Only paths that exist are kept. If folder
                // holds p1/p1-toc.pdf and 0001/m2-toc.pdf, the set has exactly those two.
                var modTocs = Enumerable.Range(1, 6).Select(i => Path.Combine(folder, $"p{i}", $"p{i}-toc.pdf")).Concat([ Path.Combine(folder, "p3", "3e-gmo", "p3e-toc.pdf") ]).Concat(new DirectoryInfo(folder).EnumerateDirectories().Where(subdir => !subdir.Name.EndsWith("add-info", StringComparison.InvariantCultureIgnoreCase)).SelectMany(subdir => new string[]{ Path.Combine(subdir.FullName, "m2-toc.pdf"), Path.Combine(subdir.FullName, "m3-toc.pdf") })).Where(File.Exists).ToHashSet();
                // Bookmarks are read only if reading links succeeded. Either failure has already
                // added a finding regardless of hide_findings, and the finally block still
                // disposes the document.
                if (!TryGetLinks(out var links) ||
                    !TryGetBookmarks(out var bookmarks)
                    )
                    return;
                // Any existing module page selects the main-page rules; none selects the gtoc
                // rules in the else branch.
                if (modTocs.Any())
                {
                    // Every link and bookmark that has a target counts here, with no iseq, idoc or
                    // rooted filter. Keys are full target paths resolved from the page's folder
                    // and compared ignoring case.
                    var linkDict = Common.GetLinkDictionary(_backboneManager, links, Path.GetDirectoryName(tocFile),
                        null, info => !string.IsNullOrEmpty(info.TargetFile));
                    var bookmarkDict = Common.GetLinkDictionary(_backboneManager, bookmarks, Path.GetDirectoryName(tocFile),
                        null, info => !string.IsNullOrEmpty(info.TargetFile));
                    if (!hideFindings)
                    {
                        // Broken and corrupt targets are reported only inside this block, so
                        // hide_findings suppresses them as well.
                        foreach (var linkInfo in linkDict.SelectMany(kvp => kvp.Value).Where(info => info.LinkType.HasFlag(LinkType.broken) || info.LinkType.HasFlag(LinkType.corrupt)))
                            _engine.ReportBrokenLink(action, linkInfo, tocFile);
                        foreach (var bookmarkInfo in bookmarkDict.SelectMany(kvp => kvp.Value).Where(info => info.LinkType.HasFlag(LinkType.broken) || info.LinkType.HasFlag(LinkType.corrupt)))
                            _engine.ReportBrokenBookmark(action, bookmarkInfo, tocFile);
                        if (forbidLinksToAddInfo)
                        {
                            // A target is in add-info when any segment of its full path equals
                            // add-info, ignoring case, including folders above the page; each link
                            // gives its own finding.
                            foreach (var foundTargetInAddInfo in linkDict.Where(kvp => kvp.Key.Split(Path.DirectorySeparatorChar).Contains("add-info", StringComparer.InvariantCultureIgnoreCase)).SelectMany(kvp => kvp.Value))
                                _engine.Reporting.AddFindingPdf(action, tocFile!, Path.GetFileName(tocFile), true,
                                    "Found link pointing to document in add-info (which is not allowed): " + foundTargetInAddInfo.TargetFile);
                            foreach (var foundTargetInAddInfo in bookmarkDict.Where(kvp => kvp.Key.Split(Path.DirectorySeparatorChar).Contains("add-info", StringComparer.InvariantCultureIgnoreCase)).SelectMany(kvp => kvp.Value))
                                _engine.Reporting.AddFindingPdf(action, tocFile!, Path.GetFileName(tocFile), true,
                                    "Found bookmark pointing to document in add-info (which is not allowed): " + foundTargetInAddInfo.TargetFile);
                        }
                        // Every module page path ends in -toc.pdf, so in strict mode any link or
                        // bookmark target not ending in -toc.pdf is reported once per target. For
                        // example, p1/doc.pdf is reported and p1/p1-toc.pdf is not.
                        if (strictNeesMode)
                        {
                            foreach (var kvp in linkDict.Where(kvp => !kvp.Key.EndsWith("-toc.pdf", StringComparison.InvariantCultureIgnoreCase) && !modTocs.Contains(kvp.Key)))
                                _engine.Reporting.AddFindingPdf(action, tocFile!, _engine.Localization.AddWrapper("i18n_txt_rpt_issues_found"), false,
                                    _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_unexpected_link_in_vnees_main_toc") + Path.GetRelativePath(folder, kvp.Key));
                            foreach (var kvp in bookmarkDict.Where(kvp => !kvp.Key.EndsWith("-toc.pdf", StringComparison.InvariantCultureIgnoreCase) && !modTocs.Contains(kvp.Key)))
                                _engine.Reporting.AddFindingPdf(action, tocFile!, _engine.Localization.AddWrapper("i18n_txt_rpt_issues_found"), false,
                                    _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_unexpected_bookmark_in_vnees_main_toc") + Path.GetRelativePath(folder, kvp.Key));
                        }
                        // A module page passes if either a link or a bookmark reaches it;
                        // p2/p2-toc.pdf reached only by a bookmark gives no finding.
                        foreach (var toc in modTocs.Where(toc => !linkDict.ContainsKey(toc) && !bookmarkDict.ContainsKey(toc)))
                            _engine.Reporting.AddFindingPdf(action, tocFile!, tocFile!, false,
                                _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_missing_link_in_vnees_main_toc") + Path.GetRelativePath(folder, toc));
                    }
                }
                else
                {
                    // In gtoc mode only targets flagged iseq and not idoc or rooted are kept, so a
                    // link written as an absolute path never counts as reaching a file.
                    var allLinkDict = Common.GetLinkDictionary(_backboneManager, links, folder,
                        null, info => !string.IsNullOrEmpty(info.TargetFile) && info.LinkType.HasFlag(LinkType.iseq) && !info.LinkType.HasFlag(LinkType.idoc) && !info.LinkType.HasFlag(LinkType.rooted));
                    var allBookmarkDict = Common.GetLinkDictionary(_backboneManager, bookmarks, folder,
                        null, info => !string.IsNullOrEmpty(info.TargetFile) && info.LinkType.HasFlag(LinkType.iseq) && !info.LinkType.HasFlag(LinkType.idoc) && !info.LinkType.HasFlag(LinkType.rooted));
                    if (!hideFindings)
                    {
                        // Here add-info is sought only in the path relative to folder, so folders
                        // above the page do not count. Only targets that exist are reported, one
                        // finding per target file however many links point to it.
                        if (forbidLinksToAddInfo)
                        {
                            foreach (var kvp in allLinkDict.Where(kvp => Path.GetRelativePath(folder, kvp.Key).Split(Path.DirectorySeparatorChar).Contains("add-info", StringComparer.InvariantCultureIgnoreCase) && File.Exists(kvp.Key)))
                                _engine.Reporting.AddFindingPdf(action, Path.GetFileName(tocFile), "gtoc.pdf should not have a link or bookmark to files in add-info", true, kvp.Key);
                            foreach (var kvp in allBookmarkDict.Where(kvp => Path.GetRelativePath(folder, kvp.Key).Split(Path.DirectorySeparatorChar).Contains("add-info", StringComparer.InvariantCultureIgnoreCase) && File.Exists(kvp.Key)))
                                _engine.Reporting.AddFindingPdf(action, Path.GetFileName(tocFile), "gtoc.pdf should not have a link or bookmark to files in add-info", true, kvp.Key);
                        }

                        // Only a file named gtoc.pdf directly in folder is exempt; every other
                        // file below folder, at any depth, is checked.
                        foreach (var targetFile in Workflow.Common.IO.EnumerateFiles(folder, "*.*", SearchOption.AllDirectories, null, _logger, false)
                                .Where(f => !f.Equals(Path.Combine(folder, "gtoc.pdf"), StringComparison.InvariantCultureIgnoreCase)))
                        {
                            // Everything under an "add-info" folder is skipped; when an ignore
                            // list is given, the files it names are skipped as well.
                            if (Path.GetRelativePath(folder, targetFile).Split(Path.DirectorySeparatorChar)
                                    .Contains("add-info", StringComparer.InvariantCultureIgnoreCase)
                                || (!string.IsNullOrEmpty(ignoreFileList) && _engine.IgnoreFile(targetFile, ignoreFileList)))
                                continue;
                            // A file passes with either a link or a bookmark, matched on its full
                            // path ignoring case.
                            if (!allLinkDict.ContainsKey(targetFile) && !allBookmarkDict.ContainsKey(targetFile))
                                _engine.Reporting.AddFindingPdf(action, tocFile!, tocFile!, false, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_missing_link_to") + targetFile);
                        }
                    }
                }
            }
            finally
            {
                // Runs on every exit from the try, including the early return after a failed read.
                if (pdfDoc != null)
                    pdfDoc.Dispose();
            }

            // Both local functions turn any exception into a finding and a log entry, hand back an
            // empty list and return false. The finding is added even when hide_findings is set.
            bool TryGetLinks(out IEnumerable<LinkInfo> links)
            {
                try
                {
                    links = _context.GetHyperlinks(tocFile, pdfDoc!, processMultiAction, caseSensitive, false, false, _logger);
                    return true;
                }
                catch (Exception ex)
                {
                    _engine.Reporting.AddFindingPdf(action, tocFile, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_could_not_get_hyperlinks"), true, tocFile);
                    _logger.LogError(ex, "Could not process hyperlinks from {0}", tocFile);
                    links = Array.Empty<LinkInfo>();
                    return false;
                }
            }

            // Same pattern as TryGetLinks, reading bookmarks with the same options.
            bool TryGetBookmarks(out IEnumerable<LinkInfo> bookmarks)
            {
                try
                {
                    bookmarks = _context.GetBookmarks(tocFile, pdfDoc!, processMultiAction, caseSensitive, false, false, _logger);
                    return true;
                }
                catch (Exception ex)
                {
                    _engine.Reporting.AddFindingPdf(action, tocFile, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_could_not_get_bookmarks"), true, tocFile);
                    _logger.LogError(ex, "Could not process bookmarks from {0}", tocFile);
                    bookmarks = Array.Empty<LinkInfo>();
                    return false;
                }
            }
        }
        #endregion
        #endregion
    }
}
