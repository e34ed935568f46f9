/*
 * Checks the NeeS main table of contents given as `toc_file`. If any module TOC m1 to m5 exists
 * beneath its folder, every non-web link must target one of those TOCs, and each existing module
 * TOC must be linked. If none exist, every file under the folder except `ctd-toc.pdf` must be
 * linked from it. Broken or corrupt links to checked targets are reported. A missing `toc_file`
 * ends the action silently. A load failure ends the action with an error, and when the fallback
 * applies the base class runs instead.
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
    public class Check_NeeS_Criterion_1_5Action(IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context, ILogger<Check_NeeS_Criterion_1_5Action> logger) : global::Zalvavia.Workflow.Extension.Pdf.Check_NeeS_Criterion_1_5Action(engine, backboneManager, context, logger)
    {
        protected override CompatMode _compatMode => CompatMode.Yapp;

        public override string Id => ActionIds.Check_NeeS_Criterion_1_5.ToString();

        public override string Category => @"PDF";

        public override void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            var pdfFile = parameters.GetParameterResolved("toc_file", false); // pdf file path
            var processMultiAction = _engine.BoolFromString(parameters.GetParameter("process_multi_actions", "false"));
            var caseSensitive = parameters.GetParameterResolved("case_sensitive", false, string.Empty);
            var successTarget = parameters.GetParameterResolved("save_success_to", false, string.Empty).Trim();
            var errorTarget = parameters.GetParameterResolved("save_error_to", false, string.Empty).Trim();
            var includeEncrypted = _engine.IncludeEncryptedCompatible() ? _engine.BoolFromString(parameters.GetParameter("include_encrypted", "false")) : true;
            // `File.Exists` returns false for a null or empty path as well, so an unset parameter
            // also ends the action here.
            if (!File.Exists(pdfFile))
            {
                // Do nothing
                return;
            }

            PdfDocument pdfiumDoc;
            try
            {
                pdfiumDoc = PdfDocument.Load(_pdfium, pdfFile);
            }
            catch (Exception ex)
            {
                // A load failure is always logged and ends the action. `HandleError` is skipped
                // when `Common.PdfFileNotFound` classifies the exception as a missing file.
                if (!Common.PdfFileNotFound(ex, pdfFile))
                {
                    _engine.HandleError(action, successTarget, errorTarget, true, string.Empty, "Document could not be opened: " + pdfFile);
                }
                _logger.LogError("Could not load {0}", pdfFile);
                return;
            }

            // When the fallback applies, the document is disposed before delegating, so the base
            // `Execute` runs with no document held open by this override.
            if (this._context.PdfiumFallbackApplicable(pdfiumDoc, onlyWhenYappCouldNotOpenPdf: false))
            {
                pdfiumDoc.Dispose();
                base.Execute(action, parameters);
                return;
            }

            using (var doc = pdfiumDoc)
            {
                IEnumerable<LinkInfo> hyperlinks;
                try
                {
                    // include_encrypted decides, as in the sibling checks, whether the links of an
                    // encrypted page are read at all.
                    hyperlinks = _context.YappGetHyperlinks(pdfFile, doc, processMultiAction, caseSensitive, checkDestinations: false, totalCountOnly: false, includeEncrypted: includeEncrypted, _logger);
                }
                catch (Exception ex)
                {
                    _engine.Reporting.AddFindingPdf(action, pdfFile, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_could_not_get_hyperlinks"), true, pdfFile);
                    _logger.LogError(ex, "Could not process hyperlinks from {0}", pdfFile);
                    return;
                }

                var folder = Path.GetDirectoryName(pdfFile);
                // This path is used only in the no-module branch, to exempt the main TOC from
                // needing a link to itself. For pdfFile D/ctd-toc.pdf it is D/ctd-toc.pdf.
                var mainToc = Path.Combine(folder, "ctd-toc.pdf");
                // Only module TOCs that exist on disk enter the map, keyed by path, with their
                // number as the value. For example, if only m1 and m3 exist, the map is
                // {D/m1/m1-toc.pdf: 1, D/m3/m3-toc.pdf: 3}, and m2 is never required.
                var moduleTocs = Enumerable.Range(1, 5)
                    .Select(i => (Path: Path.Combine(folder, $"m{i}", $"m{i}-toc.pdf"), i))
                    .Where(t => File.Exists(t.Path))
                    .ToDictionary(t => t.Path, t => t.i);

                if (moduleTocs.Any())
                {
                    // Web links are excluded from this dictionary, so links to other targets
                    // remain. Each target key that is not an existing module TOC gets an
                    // "unexpected link" finding. When that key's first link has no target file,
                    // the finding names the TOC itself instead of the key.
                    var links = Common.GetLinkDictionary(_backboneManager, hyperlinks, folder, IncludeTargetExists: null, info => !info.LinkType.HasFlag(LinkType.extwww));
                    foreach (var kvp in links.Where(kvp => !moduleTocs.ContainsKey(kvp.Key)))
                    {
                        _engine.Reporting.AddFindingPdf(action, pdfFile, pdfFile, false, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_unexpected_link_in_nees_main_toc") + (string.IsNullOrEmpty(kvp.Value.FirstOrDefault()?.TargetFile) ? pdfFile : kvp.Key));
                    }
                    // A linked module TOC only has its broken or corrupt links reported. An
                    // unlinked one gets a missing-link finding naming it by number, for example
                    // "m3".
                    foreach (var moduleToc in moduleTocs)
                    {
                        if (links.TryGetValue(moduleToc.Key, out var info))
                        {
                            foreach (var linkInfo in info.Where(info => info.LinkType.HasFlag(LinkType.broken) || info.LinkType.HasFlag(LinkType.corrupt)))
                            {
                                _engine.ReportBrokenLink(action, linkInfo, pdfFile);
                            }
                        }
                        else
                        {
                            _engine.Reporting.AddFindingPdf(action, pdfFile, pdfFile, false, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_missing_link_in_nees_main_toc") + $"m{moduleToc.Value}");
                        }
                    }
                }
                else
                {
                    var links = Common.GetLinkDictionary(_backboneManager, hyperlinks, folder, IncludeTargetExists: null, info => !string.IsNullOrEmpty(info.TargetFile) && info.LinkType.HasFlag(LinkType.iseq) && !info.LinkType.HasFlag(LinkType.idoc) && !info.LinkType.HasFlag(LinkType.rooted));
                    // No ignore list is applied here, so every file under the folder, at any
                    // depth, must be linked from the main TOC.
                    var allFiles = IO.EnumerateFiles(folder, "*.*", SearchOption.AllDirectories, null, _logger, false);
                    foreach (var file in allFiles.Where(f => !f.Equals(mainToc, StringComparison.InvariantCultureIgnoreCase)))
                    {
                        if (links.TryGetValue(file, out var info))
                        {
                            foreach (var linkInfo in info.Where(info => info.LinkType.HasFlag(LinkType.broken) || info.LinkType.HasFlag(LinkType.corrupt)))
                            {
                                _engine.ReportBrokenLink(action, linkInfo, pdfFile);
                            }
                        }
                        else
                        {
                            _engine.Reporting.AddFindingPdf(action, pdfFile, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_nees_missing_link"), false, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_missing_link_to") + file);
                        }
                    }
                }
            }
        }
    }
}
