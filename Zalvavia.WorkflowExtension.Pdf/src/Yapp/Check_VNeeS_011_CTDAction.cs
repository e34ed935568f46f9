/*
 * Runs the CTD table-of-contents check over every TOC file under r_app_path that matches the
 * toc_file pattern, searching all subfolders. Each TOC path is appended to a shared workflow
 * variable, the PDF is opened with PDFium, and its hyperlinks and bookmarks are read through
 * either the fallback readers or the Yapp readers of the context. Both lists are filtered into
 * dictionaries keyed by target file. These feed two checks: optional findings for targets inside
 * an add-info folder, and a missing-link finding for every unignored file in the TOC's folder that
 * neither dictionary holds.
 */
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Zalvavia.Workflow.Extension.Pdf.Yapp
{
    /// <summary>
    /// Yapp-mode variant of the CTD table-of-contents check: every file under the folder of each
    /// matching TOC file, other than those of the ignore list, must be reached by a link or a
    /// bookmark.
    /// </summary>
    public class Check_VNeeS_011_CTDAction : Pdf.Check_VNeeS_011_CTDAction
    {
        protected override CompatMode _compatMode => CompatMode.Yapp;
        public Check_VNeeS_011_CTDAction(IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context, ILogger<Check_VNeeS_011_CTDAction> logger) : base(engine, backboneManager, context, logger)
        { }
        public override string Id => ActionIds.Check_VNeeS_011_CTD.ToString();
        public override string Category => "PDF";
        #region execution

        public override void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            // A missing toc_file becomes empty text instead of null before it is used as the
            // search pattern.
            string tocFile = parameters.GetParameterResolved("toc_file") ?? string.Empty;
            string ignoreFileList = parameters.GetParameter("ignore_file_list", string.Empty);
            bool forbidAddInfoLinks = _engine.BoolFromString(parameters.GetParameterResolved("forbid_links_to_add_info", false, "false"));
            bool processMulti = _engine.BoolFromString(parameters.GetParameter("process_multi_actions", "false"));
            string caseSensitive = parameters.GetParameterResolved("case_sensitive");
            string save_successTo = parameters.GetParameterResolved("save_success_to").Trim();
            string save_errorTo = parameters.GetParameterResolved("save_error_to").Trim();
            bool hideFinding = _engine.BoolFromString(parameters.GetParameterResolved("hide_findings", false, "false"));
            bool includeEncrypted = _engine.IncludeEncryptedCompatible() ? _engine.BoolFromString(parameters.GetParameter("include_encrypted", "false")) : true;

            // Process each file matching the pattern
            var tocFiles = IO.EnumerateFiles(_engine.GetVariable<string>("r_app_path"), tocFile, SearchOption.AllDirectories, null, _logger);
            foreach (var file in tocFiles)
            {
                string folder = Path.GetDirectoryName(file);
                // r_m2_m3_tocsies accumulates TOC paths joined by "|", and this happens before any
                // check on the file: with "a/m2-toc.pdf" already stored, the next TOC
                // "b/m3-toc.pdf" yields "a/m2-toc.pdf|b/m3-toc.pdf".
                var existingTocs = _engine.GetVariable<string>("r_m2_m3_tocsies");
                _engine.SetVariable("r_m2_m3_tocsies", string.IsNullOrEmpty(existingTocs) ? file : existingTocs + "|" + file);
                // This returns from Execute, so any TOC files still left in the enumeration are
                // not checked.
                if (!Directory.Exists(folder))
                    return; //not the expected file

                // Open PDF
                PDFiumCore.PdfDocument pdfDoc;
                try
                {
                    // The document is opened directly with PDFium here, not through the context's
                    // compat-mode loader.
                    pdfDoc = PDFiumCore.PdfDocument.Load(_pdfium, file);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, ex.Message);
                    _engine.HandleError(action, save_successTo, save_errorTo, !hideFinding, string.Empty, "Document could not be opened: " + file);
                    // An unopenable TOC is skipped and the next TOC is checked.
                    continue;
                }

                using (pdfDoc)
                {
                    // Retrieve hyperlinks
                    IEnumerable<LinkInfo> hyperlinks;
                    try
                    {
                        // The fallback check selects the reader for each document, and only the
                        // Yapp reader takes include_encrypted.
                        hyperlinks = _context.PdfiumFallbackApplicable(pdfDoc, false) ? _context.GetHyperlinks(file, pdfDoc, processMulti, caseSensitive, false, false, _logger) : _context.YappGetHyperlinks(file, pdfDoc, processMulti, caseSensitive, false, false, includeEncrypted, _logger);
                    }
                    catch (Exception ex)
                    {
                        // A read failure becomes a finding plus an empty list, so the checks below
                        // still run; with no links, every file in the folder is then reported as
                        // missing unless a bookmark reaches it.
                        _engine.Reporting.AddFindingPdf(action, file, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_could_not_get_hyperlinks"), true, file);
                        _logger.LogError(ex, "Could not process hyperlinks from {0}", file);
                        hyperlinks = Array.Empty<LinkInfo>();
                    }
                    // Only links that have a target file and whose flags include iseq but neither
                    // idoc nor rooted are kept. The keys are later matched against enumerated file
                    // paths, so a target counts as linked only if its key has that same path form.
                    var links = Common.GetLinkDictionary(_backboneManager, hyperlinks, folder, null, info => !string.IsNullOrEmpty(info.TargetFile) && info.LinkType.HasFlag(LinkType.iseq) && !info.LinkType.HasFlag(LinkType.idoc) && !info.LinkType.HasFlag(LinkType.rooted));

                    // Retrieve bookmarks
                    IEnumerable<LinkInfo> foundBookmarks;
                    try
                    {
                        foundBookmarks = _context.PdfiumFallbackApplicable(pdfDoc, false) ? _context.GetBookmarks(file, pdfDoc, processMulti, caseSensitive, false, false, _logger) : _context.YappGetBookmarks(file, pdfDoc, processMulti, caseSensitive, false, false, includeEncrypted, _logger);
                    }
                    catch (Exception ex)
                    {
                        _engine.Reporting.AddFindingPdf(action, file, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_could_not_get_bookmarks"), true, file);
                        _logger.LogError(ex, "Could not process bookmarks from {0}", file);
                        foundBookmarks = Array.Empty<LinkInfo>();
                    }
                    var bookmarks = Common.GetLinkDictionary(_backboneManager, foundBookmarks, folder, null, info => !string.IsNullOrEmpty(info.TargetFile) && info.LinkType.HasFlag(LinkType.iseq) && !info.LinkType.HasFlag(LinkType.idoc) && !info.LinkType.HasFlag(LinkType.rooted));

                    // Check that no link or bookmark points into "add-info"
                    if (!hideFinding && forbidAddInfoLinks)
                    {
                        // A target counts as add-info when any folder segment of its path relative
                        // to the TOC folder equals "add-info" in any letter case and the file
                        // exists; for folder m2 and target m2/add-info/x.pdf, the segments are
                        // add-info and x.pdf. The finding is located by the TOC's file name only.
                        foreach (var linkTarget in links.Keys.Where(f => Path.GetRelativePath(folder, f).Split(Path.DirectorySeparatorChar).Contains("add-info", StringComparer.InvariantCultureIgnoreCase) && File.Exists(f)))
                        {
                            _engine.Reporting.AddFindingPdf(action, Path.GetFileName(file), "gtoc.pdf should not have a link or bookmark to files in add-info", true, linkTarget);
                        }
                        foreach (var bookmarkTarget in bookmarks.Keys.Where(f => Path.GetRelativePath(folder, f).Split(Path.DirectorySeparatorChar).Contains("add-info", StringComparer.InvariantCultureIgnoreCase) && File.Exists(f)))
                        {
                            _engine.Reporting.AddFindingPdf(action, Path.GetFileName(file), "gtoc.pdf should not have a link or bookmark to files in add-info", true, bookmarkTarget);
                        }
                    }

                    // Generate missing-link findings for any file not ignored and not present in either dictionary
                    foreach (var missing in IO.EnumerateFiles(folder, "*.*", SearchOption.AllDirectories, null, _logger).Where(f => !string.Equals(Path.GetFileName(f), "m2-toc.pdf", StringComparison.InvariantCultureIgnoreCase) && !string.Equals(Path.GetFileName(f), "m3-toc.pdf", StringComparison.InvariantCultureIgnoreCase) && (string.IsNullOrEmpty(ignoreFileList) || !_engine.IgnoreFile(f, ignoreFileList)) && links.ContainsKey(f) == false && bookmarks.ContainsKey(f) == false))
                    {
                        _engine.Reporting.AddFindingPdf(action, file, file, false, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_missing_link_to") + missing);
                    }
                }
            }
        }
        #endregion
    }
}
