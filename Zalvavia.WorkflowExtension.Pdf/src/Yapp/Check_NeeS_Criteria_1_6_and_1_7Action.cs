/*
 * Checks that the files of a sequence folder are reached by in-sequence hyperlinks from its
 * table-of-contents PDFs. With no `toc_file`, it scans the whole sequence directory named by an
 * engine variable. It then gathers links from `ctd-toc.pdf` and the five module TOCs, and reports
 * every non-ignored file that no TOC links to. With an existing `toc_file`, it reports that TOC's
 * broken links, its links leaving its own folder, and files in that folder it does not link to. If
 * the context says the fallback applies, the work is handed to the base class.
 */
using Zalvavia.PDFiumCore;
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
    public class Check_NeeS_Criteria_1_6_and_1_7Action(IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context, ILogger<Check_NeeS_Criteria_1_6_and_1_7Action> logger) : global::Zalvavia.Workflow.Extension.Pdf.Check_NeeS_Criteria_1_6_and_1_7Action(engine, backboneManager, context, logger)
    {
        protected override CompatMode _compatMode => CompatMode.Yapp;

        public override string Id => ActionIds.Check_NeeS_Criteria_1_6_and_1_7.ToString();

        public override string Category => @"PDF";

        public override void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            var tocFile = parameters.GetParameterResolved("toc_file", false);
            var ignoreFiles = parameters.GetParameterResolved("ignore_file_list", false, string.Empty);
            var processMultiAction = _engine.BoolFromString(parameters.GetParameter("process_multi_actions", "false"));
            var caseSensitive = parameters.GetParameterResolved("case_sensitive", false, string.Empty);
            var successTarget = parameters.GetParameterResolved("save_success_to", false, string.Empty).Trim();
            var errorTarget = parameters.GetParameterResolved("save_error_to", false, string.Empty).Trim();
            var hideFindings = _engine.BoolFromString(parameters.GetParameterResolved("hide_findings", false, "false"));
            // When the engine is not compatible with the `include_encrypted` setting, encrypted
            // content is always included. Otherwise the parameter decides, and it defaults to
            // false.
            var includeEncrypted = _engine.IncludeEncryptedCompatible() ? _engine.BoolFromString(parameters.GetParameter("include_encrypted", "false")) : true;
            // An empty `toc_file` selects whole-sequence mode. A non-empty path that does not
            // exist matches neither branch, so the action reports nothing.
            if (string.IsNullOrEmpty(tocFile))
            {
                var sequenceDir = new DirectoryInfo(_engine.GetVariable<string>("r_sequence_path_backslash"));
                // Ignored documents are removed here, so they can never produce a missing-link
                // finding. The set ignores case, which keeps membership tests independent of how
                // paths are cased on disk.
                var allFiles = IO.EnumerateFiles(sequenceDir.FullName, "*.*", SearchOption.AllDirectories, null, _logger, false)
                    .Where(file => !_context.IgnoreThisDocument(action, parameters.GetImplementationIndex(), true, file, ignoreFiles, false, _logger, false))
                    .ToHashSet(StringComparer.InvariantCultureIgnoreCase);
                // This is a lazy sequence of six candidate paths, built whether or not the files
                // exist. For a sequence directory D, it yields D/ctd-toc.pdf and D/m1/m1-toc.pdf
                // through D/m5/m5-toc.pdf, using the platform separator. The sequence is
                // re-enumerated by each `ToDictionary` that reads it.
                var allTocs =
                    new[] { "ctd-toc.pdf" }
                    .Concat(Enumerable.Range(1, 5).Select(i => Path.Combine($"m{i}", $"m{i}-toc.pdf")))
                    .Select(f => Path.Combine(sequenceDir.FullName, f))
                    ;
                // Maps each candidate TOC to its link dictionary. A TOC that is absent or fails to
                // load maps to an empty dictionary, so it adds no links instead of aborting the
                // check. Only links flagged `iseq` and not flagged `idoc` or `rooted` are kept.
                // The TOC's own directory is passed as the base folder.
                var linkDictionary = allTocs
                    .ToDictionary(
                        f => f,
                        f =>
                        {
                            if (!PdfDocument.TryLoad(_pdfium, f, null, out var tocPdf, out _))
                            {
                                return new Dictionary<string, IEnumerable<LinkInfo>>();
                            }

                            // The `using` releases each loaded TOC once its links are collected,
                            // even if gathering them throws.
                            using (tocPdf)
                            {
                                var hyperlinks = _context.YappGetHyperlinks(f, tocPdf, processMultiAction, caseSensitive, checkDestinations: false, totalCountOnly: false, includeEncrypted: true);
                                return Common.GetLinkDictionary(
                                    _backboneManager,
                                    hyperlinks,
                                    Path.GetDirectoryName(f),
                                    IncludeTargetExists: null,
                                    info => info.LinkType.HasFlag(LinkType.iseq) && !info.LinkType.HasFlag(LinkType.idoc) && !info.LinkType.HasFlag(LinkType.rooted));
                            }
                        });

                _ = allTocs.ToDictionary(
                    f => f,
                    f =>
                    {
                        if (!PdfDocument.TryLoad(_pdfium, f, null, out var tocPdf, out _))
                        {
                            return new Dictionary<string, IEnumerable<LinkInfo>>();
                        }

                        using (tocPdf)
                        {
                            var bookmarks = _context.YappGetBookmarks(f, tocPdf, processMultiAction, caseSensitive, checkDestinations: false, totalCountOnly: false, includeEncrypted, _logger);
                            return Common.GetLinkDictionary(
                                _backboneManager,
                                bookmarks,
                                Path.GetDirectoryName(f),
                                IncludeTargetExists: null,
                                info => info.LinkType.HasFlag(LinkType.iseq) && !info.LinkType.HasFlag(LinkType.idoc) && !info.LinkType.HasFlag(LinkType.rooted));
                        }
                    });

                if (!hideFindings)
                {
                    // The main TOC itself is exempt. Any other file counts as linked when at least
                    // one TOC's dictionary has it as a key. Module TOCs are not exempt, so each of
                    // them needs a link from some TOC, usually `ctd-toc.pdf`.
                    foreach (var f in allFiles
                        .Where(f =>
                            !f.Equals(Path.Combine(sequenceDir.FullName, "ctd-toc.pdf"), StringComparison.InvariantCultureIgnoreCase) &&
                            !linkDictionary.Keys.Any(toc => linkDictionary[toc].ContainsKey(f))))
                    {
                        // In this branch `toc_file` is null or empty, so the finding is attached
                        // to an empty string, and the unlinked file is named in the message.
                        _engine.Reporting.AddFindingPdf(action, tocFile ?? string.Empty, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_nees_missing_link"), false, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_missing_link_to") + f);
                    }
                }
            }
            else if (File.Exists(tocFile))
            {
                PdfDocument pdfiumDoc;
                try
                {
                    // A load failure is always logged and ends the action. `HandleError` is
                    // skipped when `Common.PdfFileNotFound` classifies the exception as a missing
                    // file.
                    pdfiumDoc = PdfDocument.Load(_pdfium, tocFile);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, ex.Message);
                    if (!Common.PdfFileNotFound(ex, tocFile))
                    {
                        _engine.HandleError(action, successTarget, errorTarget, true, string.Empty, "Document could not be opened: " + tocFile);
                    }
                    return;
                }

                // When the fallback applies, the document is disposed before delegating. The base
                // `Execute` then runs with no document held open by this override.
                if (this._context.PdfiumFallbackApplicable(pdfiumDoc, onlyWhenYappCouldNotOpenPdf: false))
                {
                    pdfiumDoc.Dispose();
                    base.Execute(action, parameters);
                    return;
                }

                using (var doc = pdfiumDoc)
                {
                    try
                    {
                        // `folder` is the TOC's own directory, and the main TOC is expected one
                        // level up. For example, tocFile D/m2/m2-toc.pdf gives folder D/m2 and
                        // mainToc D/ctd-toc.pdf.
                        var folder = new FileInfo(tocFile).DirectoryName;
                        var mainToc = Path.Combine(Path.GetDirectoryName(folder), "ctd-toc.pdf");
                        var hyperlinks = _context.YappGetHyperlinks(tocFile, doc, processMultiAction, caseSensitive, checkDestinations: false, totalCountOnly: false, includeEncrypted: true);
                        // Broken and corrupt links are reported even when `hide_findings` is set,
                        // because this loop does not check that flag.
                        foreach (var info in hyperlinks.Where(info => info.LinkType.HasFlag(LinkType.broken) || info.LinkType.HasFlag(LinkType.corrupt)))
                        {
                            _engine.ReportBrokenLink(action, info, tocFile);
                        }

                        var allFiles = IO.EnumerateFiles(folder, "*.*", SearchOption.AllDirectories, null, _logger, false)
                            .Where(file => !_context.IgnoreThisDocument(action, parameters.GetImplementationIndex(), true, file, ignoreFiles, false, _logger, false))
                            .ToHashSet(StringComparer.InvariantCultureIgnoreCase);
                        // This filter also drops links without a target file. Relative targets are
                        // resolved against the TOC's folder.
                        var links = Common.GetLinkDictionary(
                            _backboneManager,
                            hyperlinks,
                            folder,
                            IncludeTargetExists: null,
                            info => !string.IsNullOrEmpty(info.TargetFile) && info.LinkType.HasFlag(LinkType.iseq) && !info.LinkType.HasFlag(LinkType.idoc) && !info.LinkType.HasFlag(LinkType.rooted));

                        if (!hideFindings)
                        {
                            // A link counts as incorrect when its target lies outside the TOC's
                            // folder and is not the main TOC. For example, from D/m2/m2-toc.pdf a
                            // link to D/m3/a.pdf is reported, but a link to D/ctd-toc.pdf is not.
                            // Every link to such a target gets its own finding.
                            foreach (var info in links
                                .Where(kvp => !string.Equals(mainToc, kvp.Key, StringComparison.InvariantCultureIgnoreCase) &&
                                    !Path.GetDirectoryName(kvp.Key).StartsWith(folder, StringComparison.InvariantCultureIgnoreCase))
                                .SelectMany(kvp => kvp.Value))
                            {
                                _engine.Reporting.AddFindingPdf(action, tocFile, tocFile, false, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_incorrect_link_to", info.TargetFile));
                            }
                            // Files whose paths end in any of the five module TOC names are
                            // exempt. Every other non-ignored file under the folder, at any depth,
                            // must be a key in `links`.
                            foreach (var file in allFiles
                                .Where(file => !Enumerable.Range(1, 5).Any(i => file.EndsWith(Path.Combine($"m{i}", $"m{i}-toc.pdf")))
                                    && !links.ContainsKey(file)))
                            {
                                _engine.Reporting.AddFindingPdf(action, tocFile, tocFile, false, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_missing_link_to") + file);
                            }
                        }
                    }
                    catch (Exception ex)
                    {
                        if (!hideFindings)
                        {
                            _engine.Reporting.AddFindingPdf(action, tocFile, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_could_not_get_hyperlinks"), true, tocFile);
                        }
                        _logger.LogError(ex, "Could not process hyperlinks from {0}", tocFile);
                    }
                }
            }
        }
    }
}
