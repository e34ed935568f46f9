/*
 * Finds every TOC PDF matching toc_file under r_app_path and appends each path to the
 * r_m2_m3_tocsies engine variable. For each TOC, it reads the hyperlinks and bookmarks through the
 * PDF context and keeps those that point to a target file. It then walks every file under the
 * TOC's folder and reports each one that neither a kept link nor a kept bookmark targets. When
 * forbid_links_to_add_info is set and findings are shown, links and bookmarks into existing files
 * under an add-info folder are also reported.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zalvavia.PDFiumCore;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using Zalvavia.Workflow.Common;
using System.Collections.Concurrent;

namespace Zalvavia.Workflow.Extension.Pdf;

/// <summary>
/// Workflow action that reports every file under a TOC's folder, other than those of the ignore
/// list, which neither a link nor a bookmark in that TOC points to, and optionally reports links
/// into add-info folders.
/// </summary>
public class Check_VNeeS_011_CTDAction(IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context, ILogger<Check_VNeeS_011_CTDAction> logger) : PdfiumAction(engine, backboneManager, context, logger), IWorkflowExtensionAction
{
    /// <summary>
    /// Only these three names are declared, but Execute also reads process_multi_actions,
    /// case_sensitive, save_success_to, save_error_to and hide_findings.
    /// </summary>
    public IEnumerable<string> Parameters { get; } = new HashSet<string> { "toc_file", "ignore_file_list", "forbid_links_to_add_info" };

    public virtual string Id => ActionIds.Check_VNeeS_011_CTD.ToString();

    public virtual string Category => "PDFIUM";

    public string Subject => "Tables of Contents";

    public string Name => "Module TOC references (VNeeS_011 2.4, CTD sections)";

    public string LicenseKey => "PDF";

    public virtual void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string folder;
        // The value serves as a file search pattern under r_app_path, and a missing parameter
        // becomes an empty string.
        string tocFile = parameters.GetParameterResolved("toc_file", false) ?? string.Empty;
        string ignoreFileList = parameters.GetParameter("ignore_file_list", string.Empty);
        
        // Defaults to "false", so the add-info check runs only when the parameter is given
        // explicitly.
        bool forbidLinks = _engine.BoolFromString(parameters.GetParameterResolved("forbid_links_to_add_info", false, "false"));

        bool processMultiActions = _engine.BoolFromString(parameters.GetParameter("process_multi_actions", "false"));
        string caseSensitive = parameters.GetParameterResolved("case_sensitive", false, string.Empty);
        // Both destinations are trimmed before HandleError uses them for the open-failure report.
        string saveResultTo = parameters.GetParameterResolved("save_success_to", false, string.Empty).Trim();
        string saveErrorTo = parameters.GetParameterResolved("save_error_to", false, string.Empty).Trim();
        bool hideFindings = _engine.BoolFromString(parameters.GetParameterResolved("hide_findings", false, "false"));

        // Each matching file in any subdirectory is treated as a TOC, and its folder bounds the
        // files it must cover.
        foreach (var file in Workflow.Common.IO.EnumerateFiles(_engine.GetVariable<string>("r_app_path"), tocFile, SearchOption.AllDirectories, null, _logger))
        {
            // add the list of tocs
            folder = Path.GetDirectoryName(file);
            var list = _engine.GetVariable<string>("r_m2_m3_tocsies", string.Empty);
            // Paths are joined with "|". For example, an existing "a/m2-toc.pdf" and a new
            // "b/m3-toc.pdf" give "a/m2-toc.pdf|b/m3-toc.pdf", and the first TOC is stored alone.
            _engine.SetVariable("r_m2_m3_tocsies", string.IsNullOrEmpty(list) ? file : list + "|" + file);
            if (!Directory.Exists(folder))
            {
                // The return leaves Execute completely, so no later TOC in the enumeration is
                // checked.
                return;
            }
            PdfDocument doc;
            IDictionary<string, IEnumerable<LinkInfo>> links, bookmarks;
            

            try
            {
                doc = PdfDocument.Load(_pdfium, file);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, ex.Message);
                _engine.HandleError(action, saveResultTo, saveErrorTo, !hideFindings, string.Empty, "Document could not be opened: " + file, null);
                // A TOC that cannot be opened is skipped and the next TOC is checked.
                continue;
            }
            // The document stays open until both links and bookmarks have been read from it.
            using (doc)
            {
                IEnumerable<LinkInfo> linksEnumerator;
                try
                {
                    linksEnumerator = _context.GetHyperlinks(file, doc, processMultiActions, caseSensitive, false, false, _logger);
                }
                catch (Exception ex)
                {
                    _engine.Reporting.AddFindingPdf(action, file, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_could_not_get_hyperlinks"), true, file);
                    _logger.LogError(ex, "Could not process hyperlinks from {0}", file);
                    // An unreadable link set is reported and replaced with an empty one, so the
                    // coverage check still runs and relies on bookmarks alone.
                    linksEnumerator = Array.Empty<LinkInfo>();
                }
                // Kept links must have a target file and the iseq flag, and must lack the idoc and
                // rooted flags. The keys are later matched by ContainsKey against full paths from
                // the folder walk.
                links = Common.GetLinkDictionary(_backboneManager, linksEnumerator, folder, null, info => !string.IsNullOrEmpty(info.TargetFile) && info.LinkType.HasFlag(LinkType.iseq) && !info.LinkType.HasFlag(LinkType.idoc) && !info.LinkType.HasFlag(LinkType.rooted));
                IEnumerable<LinkInfo> bookmarksEnumerator;
                try
                {
                    bookmarksEnumerator = _context.GetBookmarks(file, doc, processMultiActions, caseSensitive, false, false, _logger);
                }
                catch (Exception ex)
                {
                    _engine.Reporting.AddFindingPdf(action, file, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_could_not_get_bookmarks"), true, file);
                    _logger.LogError(ex, "Could not process bookmarks from {0}", file);
                    // As with links, bookmarks fall back to an empty set after a reported failure.
                    bookmarksEnumerator = Array.Empty<LinkInfo>();
                }
                bookmarks = Common.GetLinkDictionary(_backboneManager, bookmarksEnumerator, folder, null, info => !string.IsNullOrEmpty(info.TargetFile) && info.LinkType.HasFlag(LinkType.iseq) && !info.LinkType.HasFlag(LinkType.idoc) && !info.LinkType.HasFlag(LinkType.rooted));
                
                // perform the check for links in gtoc.pdf
                if (!hideFindings & forbidLinks)
                {
                    // find the error condition for links
                    foreach (var link in links.Keys.Where(f => Path.GetRelativePath(folder, f).Split(Path.DirectorySeparatorChar).Contains("add-info", StringComparer.InvariantCultureIgnoreCase) && File.Exists(f)))
                    {
                        _engine.Reporting.AddFindingPdf(action, Path.GetFileName(file), "gtoc.pdf should not have a link or bookmark to files in add-info", true, link);
                    }

                    // find the error condition for links in bookmarks
                    foreach (var link in bookmarks.Keys.Where(f => Path.GetRelativePath(folder, f).Split(Path.DirectorySeparatorChar).Contains("add-info", StringComparer.InvariantCultureIgnoreCase) && File.Exists(f)))
                    {
                        _engine.Reporting.AddFindingPdf(action, Path.GetFileName(file), "gtoc.pdf should not have a link or bookmark to files in add-info", true, link);
                    }

                }

                // perform the checking
                foreach (string filepdf in Workflow.Common.IO.EnumerateFiles(folder, "*.*", SearchOption.AllDirectories, null, _logger).Where(f => !string.Equals(Path.GetFileName(f), "m2-toc.pdf", StringComparison.InvariantCultureIgnoreCase) && !string.Equals(Path.GetFileName(f), "m3-toc.pdf", StringComparison.InvariantCultureIgnoreCase) && (string.IsNullOrEmpty(ignoreFileList) || !_engine.IgnoreFile(f, ignoreFileList)) && !links.ContainsKey(f) && !bookmarks.ContainsKey(f)))
                {
                    // find absences of links to toc file
                    _engine.Reporting.AddFindingPdf(action, file, file, false, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_missing_link_to") + filepdf);
                }
            }
        }
    }
}
