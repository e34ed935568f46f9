/*
 * Checks that the PDF table-of-contents files in a submission folder reach every other file there
 * by a link or a bookmark, and can also report links or bookmarks that point into add-info
 * folders. Execute reads its parameters first. An empty toc_file scans the whole tree under
 * r_sequence_path_backslash, and a given toc_file checks only the folder of that file. In both
 * modes each TOC is opened with PDFium and read twice, once for hyperlinks and once for bookmarks.
 * Each read is filtered by the backbone manager into a dictionary per TOC. Files on disk are then
 * looked up as keys of those dictionaries to decide which findings to report.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Zalvavia.PDFiumCore;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Pdf.Yapp;
#region Action
public class Check_VNeeS_011Action : Extension.Pdf.Check_VNeeS_011Action
{
    /// <summary>
    /// Marks this subclass as the Yapp compatibility mode for the base check action.
    /// </summary>
    protected override CompatMode _compatMode => CompatMode.Yapp;

    public Check_VNeeS_011Action(IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context, ILogger<Check_VNeeS_011Action> logger) : base(engine, backboneManager, context, logger) { }
    /// <summary>
    /// The action id is the enum member's name, so renaming that member changes the id that
    /// workflows use.
    /// </summary>
    public override string Id => ActionIds.Check_VNeeS_011.ToString();

    public override string Category => "PDF";
    /// <summary>
    /// The two modes share the same load, read and filter steps, repeated inline for hyperlinks and
    /// for bookmarks, and differ only in which TOCs are read and which files are checked.
    /// </summary>
    public override void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var tocFile = parameters.GetParameterResolved("toc_file");
        // This value is read unresolved, and an empty list turns off the ignore check entirely.
        var ignoreList = parameters.GetParameter("ignore_file_list", string.Empty);
        var forbidLinks = _engine.BoolFromString(parameters.GetParameterResolved("forbid_links_to_add_info", false, "false"));
        var processMultiAction = _engine.BoolFromString(parameters.GetParameter("process_multi_actions", "false"));
        // Kept as a raw string and passed unchanged to every hyperlink and bookmark reader.
        var caseSensitive = parameters.GetParameterResolved("case_sensitive", false, string.Empty);
        // Both save targets are trimmed, and they are used only when the given TOC cannot be
        // opened.
        var saveSuccessTo = parameters.GetParameterResolved("save_success_to", false, string.Empty).Trim();
        var saveErrorTo = parameters.GetParameterResolved("save_error_to", false, string.Empty).Trim();
        var hideFindings = _engine.BoolFromString(parameters.GetParameterResolved("hide_findings", false, "false"));
        // When the engine reports no include-encrypted compatibility, the parameter is ignored and
        // encrypted content is always included.
        var includeEncrypted = _engine.IncludeEncryptedCompatible()
            ? _engine.BoolFromString(parameters.GetParameter("include_encrypted", "false"))
            : true;

        // An empty toc_file selects the directory-wide mode; otherwise only the given TOC and its
        // folder are checked.
        if (string.IsNullOrEmpty(tocFile))
        {
            // The sequence root is both the base for the relative TOC names and the root of the
            // recursive file scan.
            var sequencePath = new DirectoryInfo(_engine.GetVariable<string>("r_sequence_path_backslash"));
            var gtoc = Path.Combine(sequencePath.FullName, "gtoc.pdf");

            // gtoc.pdf is left out so it is never reported as missing a link to itself, and the
            // set ignores case like every later lookup.
            var allFiles = Zalvavia.Workflow.Common.IO.EnumerateFiles(sequencePath.FullName, "*.*", SearchOption.AllDirectories, null, _logger, false)
                .Where(file => !file.Equals(gtoc, StringComparison.InvariantCultureIgnoreCase)).ToHashSet(StringComparer.InvariantCultureIgnoreCase);

            // TOC candidates are relative names joined to the sequence root, and m2-toc.pdf and
            // m3-toc.pdf in the top-level directories other than add-info are added as their full
            // paths (Path.Combine keeps a rooted second part). Entries from r_m2_m3_tocsies are added after the join, so they
            // must already be full paths, and File.Exists drops every candidate that is not an
            // existing file.
            var tocs = (new string[] { "gtoc.pdf", Path.Combine("p3", "3e-gmo", "p3e-toc.pdf") })
                .Concat(Enumerable.Range(1, 6).Select(i => Path.Combine($"p{i}", $"p{i}-toc.pdf")))
                .Concat(new DirectoryInfo(sequencePath.FullName)
                    .EnumerateDirectories()
                    .Where(subDir => !subDir.Name.EndsWith("add-info", StringComparison.InvariantCultureIgnoreCase))
                    .SelectMany(subDir => new[] { Path.Combine(subDir.FullName, "m2-toc.pdf"), Path.Combine(subDir.FullName, "m3-toc.pdf") }))
                .Select(f => Path.Combine(sequencePath.FullName, f))
                .Concat(_engine.GetVariable<string>("r_m2_m3_tocsies", string.Empty).Split('|', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries))
                .Where(File.Exists);

            // Maps each TOC path to its filtered link targets. The tocs sequence must not yield
            // the same path twice, ignoring case, or ToDictionary throws; an r_m2_m3_tocsies entry
            // equal to a built-in candidate would cause this.
            var linkDictionary = tocs.ToDictionary(f => f,
                f =>
                {
                    PdfDocument? doc;
PdfLoadError pdfError;
                    // In this mode a TOC that fails to load adds no finding and simply contributes
                    // an empty dictionary.
                    if (!PdfDocument.TryLoad(_pdfium, f, null, out doc, out pdfError))
                        return new Dictionary<string, IEnumerable<LinkInfo>>();
                    // The using declaration disposes the document when the lambda returns, after
                    // the links have been read.
                    using var document = doc;
                    IEnumerable<LinkInfo> links;
                    try
                    {
                        // AES-256 documents without the fallback are sent into the catch below, so
                        // they surface as a could-not-get-hyperlinks finding.
                        if (document.IsAes256Encrypted() && !_context.PdfiumFallbackApplicable(document))
                            throw new PdfLoadException(PdfLoadError.Security);
                        // Documents for which the fallback applies are read by GetHyperlinks; all
                        // others are read by the Yapp reader with includeEncrypted.
                        links = _context.PdfiumFallbackApplicable(document) ? _context.GetHyperlinks(f, document, processMultiAction, caseSensitive, logger: _logger) :
                            _context.YappGetHyperlinks(f, document, processMultiAction, caseSensitive, false, false, includeEncrypted, _logger);
                    }
                    catch (Exception e)
                    {
                        // After a failed read the TOC still gets an entry, with no targets, so the
                        // other TOCs are still evaluated.
                        _engine.Reporting.AddFindingPdf(action, f, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_could_not_get_hyperlinks"), true, new string[] { f });
                        _logger.LogError(e, "Could not process hyperlinks from {0}", f);
                        links = Array.Empty<LinkInfo>();
                    }
                    
                    // Links are resolved against the TOC's own folder. Only links with the iseq
                    // flag set and neither idoc nor rooted set are kept as targets.
                    return _backboneManager.GetLinkDictionary(links,
                        Path.GetDirectoryName(f),
                        null,
                        info => info.LinkType.HasFlag(LinkType.iseq) && !info.LinkType.HasFlag(LinkType.idoc) &&
                                !info.LinkType.HasFlag(LinkType.rooted));
                }, StringComparer.InvariantCultureIgnoreCase);

            // Same pass as above for bookmarks, so a file counts as reached if either a link or a
            // bookmark in any TOC targets it.
            var bookmarkDictionary = tocs.ToDictionary(f => f, f =>
                {
                    PdfDocument? doc;
PdfLoadError pdfError;
                    if (!PdfDocument.TryLoad(_pdfium, f, null, out doc, out pdfError))
                        return new Dictionary<string, IEnumerable<LinkInfo>>();

                    using var document = doc;
                    IEnumerable<LinkInfo> links;
                    try
                    {
                        if (document.IsAes256Encrypted() && !_context.PdfiumFallbackApplicable(document))
                            throw new PdfLoadException(PdfLoadError.Security);
                        links = _context.PdfiumFallbackApplicable(document)
                            ? _context.GetBookmarks(f, document, processMultiAction, caseSensitive, logger: _logger)
                            : _context.YappGetBookmarks(f, document, processMultiAction, caseSensitive, false, false, includeEncrypted, _logger);
                    }
                    catch (Exception e)
                    {
                        _engine.Reporting.AddFindingPdf(action, f, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_could_not_get_bookmarks"), true, new string[] { f });
                        _logger.LogError(e, "Could not process bookmarks from {0}", f);
                        links = Array.Empty<LinkInfo>();
                    }
                    var bookmarks = _backboneManager.GetLinkDictionary(links,
                        Path.GetDirectoryName(f),
                        null,
                        info => info.LinkType.HasFlag(LinkType.iseq) && !info.LinkType.HasFlag(LinkType.idoc) &&
                                !info.LinkType.HasFlag(LinkType.rooted));
                    return bookmarks;
                }
                , StringComparer.InvariantCultureIgnoreCase);

            // The add-info ban is checked only against gtoc.pdf's links and bookmarks, and a file
            // reached by both is reported once.
            if (!hideFindings && forbidLinks)
                foreach (var file in allFiles.Where(file =>
                             file.Split(Path.DirectorySeparatorChar, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Contains("add-info", StringComparer.InvariantCultureIgnoreCase) && 
                             ((linkDictionary.ContainsKey(gtoc) && linkDictionary[gtoc].ContainsKey(file)) || 
                              (bookmarkDictionary.ContainsKey(gtoc) && bookmarkDictionary[gtoc].ContainsKey(file)))))
                {
                    _engine.Reporting.AddFindingPdf(action, Path.GetFileName(tocFile), $"gtoc.pdf should not have a link or bookmark to files in add-info", true, new []{file});
                }
            // Files under any add-info folder are exempt; with an ignore list, the listed files
            // are exempt as well.
            foreach (var file in allFiles.Where(file => 
                         !file.Split(Path.DirectorySeparatorChar, StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Contains("add-info", StringComparer.InvariantCultureIgnoreCase) && (string.IsNullOrEmpty(ignoreList) || !_engine.IgnoreFile(file, ignoreList)) &&
                         !linkDictionary.Any(kvp => kvp.Value.ContainsKey(file)) &&
                         !bookmarkDictionary.Any(kvp => kvp.Value.ContainsKey(file))))
            {
                _engine.Reporting.AddFindingPdf(action, tocFile, tocFile, false, new []{_engine.Localization.AddWrapper("i18n_txt_rpt_pdf_missing_link_to") + file});
            }
        }
        else
        {
            // If the TOC's folder does not exist, the action returns without any finding.
            var dir = Path.GetDirectoryName(tocFile);
            if (!Directory.Exists(dir))
                return;
            var pdfExists = File.Exists(tocFile);
            var baseFolder = _engine.GetVariable<string>("r_app_path");
            // A missing TOC is replaced by gtoc.pdf under r_app_path. dir still points at the
            // original folder, and pdfExists stays false, which later skips the missing-link scan.
            if (!pdfExists)
                tocFile = Path.Combine(baseFolder, "gtoc.pdf");
            // A substring match on p3-toc adds the sibling 3e-gmo TOC. For example, p3/p3-toc.pdf
            // also reads p3/3e-gmo/p3e-toc.pdf.
            var tocs = tocFile.Contains("p3-toc", StringComparison.InvariantCultureIgnoreCase) ? new[] { tocFile, Path.Combine(dir, "3e-gmo", "p3e-toc.pdf") } : new[] { tocFile };
            var linkDictionary = tocs.ToDictionary(f => f,
                f =>
                    {
                        PdfDocument? doc;
PdfLoadError pdfError;
                        if (!PdfDocument.TryLoad(_pdfium, f, null, out doc, out pdfError))
                        {
                            // Only a load failure of the primary TOC goes through HandleError. The
                            // extra p3e TOC fails silently, and the comparison is ordinal.
                            if (string.Equals(f, tocFile))
                            {
                                _engine.HandleError(action, saveSuccessTo, saveErrorTo, !hideFindings, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid",
                                    "Document(s) could not be opened"), f);
                                // Stores a fixed text in the error variable after HandleError, so
                                // the variable is set even when findings are hidden.
                                if (!string.IsNullOrEmpty(saveErrorTo))
                                    _engine.SetVariable(saveErrorTo, "Could not open document");
                            }
                            return new Dictionary<string, IEnumerable<LinkInfo>>();
                        }
                        using var document = doc;
                        IEnumerable<LinkInfo> links;
                        try
                        {
                            if (document.IsAes256Encrypted() && !_context.PdfiumFallbackApplicable(document))
                                throw new PdfLoadException(PdfLoadError.Security);
                            links = _context.PdfiumFallbackApplicable(document) ? _context.GetHyperlinks(f, document, processMultiAction, caseSensitive, logger: _logger)
                                : _context.YappGetHyperlinks(f, document, processMultiAction, caseSensitive, false, false, includeEncrypted, _logger);
                        }
                        catch (Exception e)
                        {
                            _engine.Reporting.AddFindingPdf(action, f, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_could_not_get_hyperlinks"), true, new string[] { f });
                            _logger.LogError(e, "Could not process hyperlinks from {0}", f);
                            links = Array.Empty<LinkInfo>();
                        }
                        return _backboneManager.GetLinkDictionary(links,
                            Path.GetDirectoryName(f),
                            null,
                            info => info.LinkType.HasFlag(LinkType.iseq) && !info.LinkType.HasFlag(LinkType.idoc) &&
                                    !info.LinkType.HasFlag(LinkType.rooted));
                    }, StringComparer.InvariantCultureIgnoreCase);

            // Bookmark load failures add no finding, because the link pass above has already
            // reported the primary TOC.
            var bookmarkDictionary = tocs.ToDictionary(f => f, f =>
                {
                    PdfDocument? doc;
PdfLoadError pdfError;
                    if (!PdfDocument.TryLoad(_pdfium, f, null, out doc, out pdfError))
                    {
                        return new Dictionary<string, IEnumerable<LinkInfo>>();
                    }
                    using var document = doc;
                    IEnumerable<LinkInfo> links;
                    try
                    {
                        if (document.IsAes256Encrypted() && !_context.PdfiumFallbackApplicable(document))
                            throw new PdfLoadException(PdfLoadError.Security);
                        links = _context.PdfiumFallbackApplicable(document)
                            ? _context.GetBookmarks(f, document, processMultiAction, caseSensitive, logger: _logger)
                            : _context.YappGetBookmarks(f, document, processMultiAction, caseSensitive, false, false, includeEncrypted, _logger);
                    }
                    catch (Exception e)
                    {
                        _engine.Reporting.AddFindingPdf(action, f, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_could_not_get_bookmarks"), true, new string[] { f });
                        _logger.LogError(e, "Could not process bookmarks from {0}", f);
                        links = Array.Empty<LinkInfo>();
                    }
                    var bookmarks = _backboneManager.GetLinkDictionary(links,
                        Path.GetDirectoryName(f),
                        null,
                        info => info.LinkType.HasFlag(LinkType.iseq) && !info.LinkType.HasFlag(LinkType.idoc) &&
                                !info.LinkType.HasFlag(LinkType.rooted));
                    return bookmarks;
                }
                , StringComparer.InvariantCultureIgnoreCase);

            if (!hideFindings && forbidLinks)
            {
                // Flattens each TOC's targets that have an add-info segment into (TOC path,
                // LinkInfo) pairs. Each link gives one finding, so two links to the same add-info
                // file give two findings.
                foreach (var (file, info) in linkDictionary.SelectMany(kvp => kvp.Value.Where(a => a.Key.Split(Path.DirectorySeparatorChar,
                             StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Contains("add-info", StringComparer.InvariantCultureIgnoreCase)).Select(kvp2 =>
                                (kvp.Key, kvp2.Value)).SelectMany(t => t.Value.Select(info => (t.Key, info)))))
                {
                    _engine.Reporting.AddFindingPdf(action, file, Path.GetFileName(file), true, new []{$"Found link pointing to document in add-info (which is not allowed): {info.TargetFile}"});
                }

                // Same flattening for bookmarks, reported with a bookmark-specific message.
                foreach (var (file, info) in bookmarkDictionary.SelectMany(kvp => kvp.Value.Where(a => a.Key.Split(Path.DirectorySeparatorChar,
                             StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries).Contains("add-info", StringComparer.InvariantCultureIgnoreCase)).Select(kvp2 =>
                                (kvp.Key, kvp2.Value)).SelectMany(t => t.Value.Select(info => (t.Key, info)))))
                {
                    _engine.Reporting.AddFindingPdf(action, file, Path.GetFileName(file), true, new []{$"Found bookmark pointing to document in add-info (which is not allowed): {info.TargetFile}"});
                }

            }
            // Known TOC paths under r_app_path are exempt from the missing-link report. Matching
            // is by full path ignoring case, so an exemption applies only where a scanned path
            // under dir is exactly one of these paths.
            var modTocs = Enumerable.Range(1, 6).Select(i => Path.Combine(baseFolder, $"p{i}", $"p{i}-toc.pdf"))
                .Concat(new[] { Path.Combine(baseFolder, "p3", "3e-gmo", "p3e-toc.pdf") }).Concat(new DirectoryInfo(baseFolder).EnumerateDirectories()
                    .Where(subdir => !subdir.Name.EndsWith("add-info", StringComparison.InvariantCultureIgnoreCase)).SelectMany(subdir =>
                        new[] { Path.Combine(subdir.FullName, "m2-toc.pdf"), Path.Combine(subdir.FullName, "m3-toc.pdf") }))
                .ToHashSet(StringComparer.InvariantCultureIgnoreCase);

            // The scan runs only for a TOC that existed, never for the gtoc.pdf substitute.
            if (pdfExists)
            {
                // Unlike the directory-wide mode, this scan has no add-info or ignore-list
                // exemption. The TOC file itself is reported unless it is linked or listed in
                // modTocs.
                foreach (var file in Zalvavia.Workflow.Common.IO.EnumerateFiles(dir, "*.*", SearchOption.AllDirectories, null, _logger, false)
                             .Where(file => !linkDictionary.Any(kvp => kvp.Value.ContainsKey(file)) && !bookmarkDictionary.Any(kvp => kvp.Value.ContainsKey(file)) && !modTocs.Contains(file)))
                {
                    _engine.Reporting.AddFindingPdf(action, tocFile, tocFile, false, new[] { _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_missing_link_to") + file });
                }
            }
        }
    }
}
#endregion
