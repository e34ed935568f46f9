/*
 * Checks the hyperlinks of a table-of-contents PDF against the files in its folder. Execute loads
 * the given TOC file and pulls its hyperlinks through the context. If any module TOC m1/m1-toc.pdf
 * to m5/m5-toc.pdf exists, the non-web links are grouped by target and compared with those module
 * TOCs only. Otherwise each file under the folder except ctd-toc.pdf must be linked. Findings and
 * broken or corrupt links go to the engine's reporting, and the loaded document is disposed on
 * every path once it has opened.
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

namespace Zalvavia.Workflow.Extension.Pdf
{
    public class Check_NeeS_Criterion_1_5Action : PdfiumAction, IWorkflowExtensionAction
    {
        public new IEnumerable<string> Parameters { get; } = new HashSet<string>()
        {
            "toc_file",
        };

        public Check_NeeS_Criterion_1_5Action(
            IWorkflowEngine engine,
            IBackboneManager backboneManager,
            IPdfWorkflowContext context,
            ILogger<Check_NeeS_Criterion_1_5Action> logger)
            : base(engine, backboneManager, context, logger)
        {
        }

        public virtual string Id => ActionIds.Check_NeeS_Criterion_1_5.ToString();
        public virtual string Category => "PDFIUM";
        public string Subject => "Tables of Contents";
        public string Name => "Main CTD TOC references (crit. #1.5)";
        public string LicenseKey => "PDF";

        public virtual void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            string tocFile = parameters.GetParameterResolved("toc_file");
            // When process_multi_actions is absent this is false; the value is passed on to
            // GetHyperlinks.
            bool allFiles = _engine.BoolFromString(parameters.GetParameter("process_multi_actions", "false"));
            string caseSensitive = parameters.GetParameterResolved("case_sensitive");
            string saveSuccessTo = parameters.GetParameterResolved("save_success_to").Trim();
            string saveErrorTo = parameters.GetParameterResolved("save_error_to").Trim();

            // A missing TOC file ends the check with no finding and no log entry.
            if (!File.Exists(tocFile))
            {
                return;
            }

            PdfDocument doc;

            try
            {
                doc = PdfDocument.Load(_pdfium, tocFile);
            }
            catch (Exception ex)
            {
                // The load error is reported through HandleError only when Common.PdfFileNotFound
                // does not match it, but it is logged in both cases.
                if (!Common.PdfFileNotFound(ex, tocFile))
                    _engine.HandleError(action, saveSuccessTo, saveErrorTo, true, string.Empty, "Document could not be opened: " + tocFile);
                _logger.LogError("Could not load {0}", tocFile);
                return;
            }

            // Disposing here covers both the early return after a hyperlink failure and the return
            // that ends the module TOC branch.
            using (doc)
            {
                IEnumerable<LinkInfo> links;

                try
                {
                    links = _context.GetHyperlinks(tocFile, doc, allFiles, caseSensitive, false, false, _logger);
                }
                catch (Exception ex)
                {
                    _engine.Reporting.AddFindingPdf(action, tocFile, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_could_not_get_hyperlinks"), true, tocFile);
                    _logger.LogError(ex, "Could not process hyperlinks from {0}", tocFile);
                    return;
                }

                var folder = System.IO.Path.GetDirectoryName(tocFile);
                var mainToc = Path.Combine(folder, "ctd-toc.pdf");
                // Maps the path of each existing module TOC to its module number. For example, if
                // only folder/m2/m2-toc.pdf exists, the map holds that one path with the value 2.
                var moduleTocs = Enumerable.Range(1, 5)
                    .Select(i => (file: Path.Combine(folder, $"m{i}", $"m{i}-toc.pdf"), index: i))
                    .Where(t => File.Exists(t.file))
                    .ToDictionary();

                // Finding any module TOC selects main-TOC mode, which returns below and skips the
                // per-file check entirely.
                if (moduleTocs.Any())
                {
                    // Links are keyed by resolved target file, and web links (extwww) are dropped
                    // first so they raise no finding.
                    IDictionary<string, IEnumerable<LinkInfo>> mainLinks = Common.GetLinkDictionary(_backboneManager, links, folder, null, info => !info.LinkType.HasFlag(LinkType.extwww));

                    // A target that is not a module TOC is unexpected. The finding names the TOC
                    // itself when the group's first link has no target file, and otherwise names
                    // the target key.
                    foreach (KeyValuePair<string, IEnumerable<LinkInfo>> kvp in mainLinks.Where(kvp => !moduleTocs.ContainsKey(kvp.Key)))
                    {
                        _engine.Reporting.AddFindingPdf(action, tocFile, tocFile, false, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_unexpected_link_in_nees_main_toc") + (string.IsNullOrEmpty(kvp.Value.FirstOrDefault()?.TargetFile) ? tocFile : kvp.Key));
                    }

                    foreach (var tuple in moduleTocs)
                    {
                        // For a linked module TOC, only its broken or corrupt links are reported.
                        // An unlinked one gets a missing-link finding ending in its module name,
                        // such as m3.
                        if (mainLinks.TryGetValue(tuple.Key, out var linksToToc))
                        {
                            foreach (var brokenLink in linksToToc.Where(info => info.LinkType.HasFlag(LinkType.broken) || info.LinkType.HasFlag(LinkType.corrupt)))
                                _engine.ReportBrokenLink(action, brokenLink, tocFile);
                        }
                        else
                        {
                            _engine.Reporting.AddFindingPdf(action, tocFile, tocFile, false, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_missing_link_in_nees_main_toc") + $"m{tuple.Value}");
                        }
                    }

                    return;
                }

                // Per-file mode keeps only links that have a target file, carry iseq, and are
                // neither idoc nor rooted.
                IDictionary<string, IEnumerable<LinkInfo>> linksByTargetFile = Common.GetLinkDictionary(_backboneManager, links, folder, null, info => (!string.IsNullOrEmpty(info.TargetFile)
                                && info.LinkType.HasFlag(LinkType.iseq)
                                && !info.LinkType.HasFlag(LinkType.idoc)
                                && !info.LinkType.HasFlag(LinkType.rooted)));

                // Every file found recursively under the folder, except the path matching
                // ctd-toc.pdf regardless of case, must appear as a key of linksByTargetFile.
                foreach (string module_file in Zalvavia.Workflow.Common.IO.EnumerateFiles(folder, "*.*", SearchOption.AllDirectories, null, _logger, false).Where(f => !f.Equals(mainToc, StringComparison.InvariantCultureIgnoreCase)))
                {
                    if (linksByTargetFile.TryGetValue(module_file, out var linksToFile))
                    {
                        foreach (var brokenLink in linksToFile.Where(info => info.LinkType.HasFlag(LinkType.broken) || info.LinkType.HasFlag(LinkType.corrupt)))
                            _engine.ReportBrokenLink(action, brokenLink, tocFile);
                    }
                    else
                    {
                        // The missing-link finding appends the unlinked file's path to the
                        // message.
                        _engine.Reporting.AddFindingPdf(action, tocFile, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_nees_missing_link"), false, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_missing_link_to") + module_file);
                    }
                }
            }
        }
    }
}
