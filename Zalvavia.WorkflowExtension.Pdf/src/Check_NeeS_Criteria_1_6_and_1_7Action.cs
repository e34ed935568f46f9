/*
 * Reads hyperlinks from NeeS contents pages with PDFium and compares their targets with the files
 * on disk, reporting unlinked files and links that leave a module folder. Both modes turn the
 * links that pass SequenceLink into case-insensitive dictionaries keyed by full target path via
 * GetLinkDictionary. Each file path found on disk is then looked up in those keys. hide_findings
 * skips these comparisons, but the pages are still loaded, and in module mode broken links are
 * still reported.
 */
using Zalvavia.PDFiumCore;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Pdf;

/// <summary>
/// Checks NeeS module contents pages with PDFium. With no toc_file every file of the sequence must
/// be linked from ctd-toc.pdf or one of the module pages m1/m1-toc.pdf to m5/m5-toc.pdf; with one,
/// that module page must link to every file of its folder and to nothing outside it except the
/// main page.
/// </summary>
public class Check_NeeS_Criteria_1_6_and_1_7Action(IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context, ILogger<Check_NeeS_Criteria_1_6_and_1_7Action> logger) : PdfiumAction(engine, backboneManager, context, logger), IWorkflowExtensionAction
{
    public IEnumerable<string> Parameters { get; } = new HashSet<string> { "toc_file", "ignore_file_list", "process_multi_actions", "case_sensitive", "save_success_to", "save_error_to", "hide_findings" };

    public virtual string Id => ActionIds.Check_NeeS_Criteria_1_6_and_1_7.ToString();
    public virtual string Category => "PDFIUM";
    public string Subject => "Tables of Contents";
    public string Name => "Module TOC references (crit. #1.6 and #1.7)";
    public string LicenseKey => "PDF";

    public virtual void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var tocFile = parameters.GetParameterResolved("toc_file", false);
        var ignoreFiles = parameters.GetParameterResolved("ignore_file_list", false, string.Empty);
        var processMultiAction = _engine.BoolFromString(parameters.GetParameter("process_multi_actions", "false"));
        var caseSensitive = parameters.GetParameterResolved("case_sensitive", false, string.Empty);
        var successTarget = parameters.GetParameterResolved("save_success_to", false, string.Empty).Trim();
        var errorTarget = parameters.GetParameterResolved("save_error_to", false, string.Empty).Trim();
        var hideFindings = _engine.BoolFromString(parameters.GetParameterResolved("hide_findings", false, "false"));

        // Keeps only links that have a target file and are flagged iseq but neither idoc nor
        // rooted; links filtered out here never count as reaching a file.
        bool SequenceLink(LinkInfo info) => !string.IsNullOrEmpty(info.TargetFile) && info.LinkType.HasFlag(LinkType.iseq) && !info.LinkType.HasFlag(LinkType.idoc) && !info.LinkType.HasFlag(LinkType.rooted);
        // Every file below folder at any depth, minus those IgnoreThisDocument rejects for
        // ignore_file_list; being a lazy query, it runs again each time it is enumerated.
        IEnumerable<string> FilesBelow(string folder) => IO.EnumerateFiles(folder, "*.*", SearchOption.AllDirectories, null, _logger, false)
            .Where(file => !_context.IgnoreThisDocument(action, parameters.GetImplementationIndex(), true, file, ignoreFiles, false, _logger, false));

        // With no toc_file, the whole sequence is checked against the main page and the five
        // module pages.
        if (string.IsNullOrEmpty(tocFile))
        {
            // The sequence folder is made an absolute path, since disk paths are matched against
            // the full-path keys built below.
            var sequenceDir = new DirectoryInfo(_engine.GetVariable<string>("r_sequence_path_backslash")).FullName;
            var mainToc = Path.Combine(sequenceDir, "ctd-toc.pdf");
            // A contents page that is absent or fails to load links to nothing.
            var linkDictionaries = new[] { mainToc }
                .Concat(Enumerable.Range(1, 5).Select(i => Path.Combine(sequenceDir, $"m{i}", $"m{i}-toc.pdf")))
                .Select(toc =>
                {
                    if (!PdfDocument.TryLoad(_pdfium, toc, null, out var tocPdf, out _) || tocPdf == null)
                        return new Dictionary<string, IEnumerable<LinkInfo>>();
                    // The using disposes each page once its links are read; GetLinkDictionary
                    // builds the lists with ToList, so the dictionary no longer needs the
                    // document.
                    using (tocPdf)
                        return _backboneManager.GetLinkDictionary(_context.GetHyperlinks(toc, tocPdf, processMultiAction, caseSensitive, logger: _logger), Path.GetDirectoryName(toc)!, null, SequenceLink);
                })
                .ToList();
            if (hideFindings)
                return;
            // A file passes when any of the six dictionaries holds its path as a key, ignoring
            // case. Only ctd-toc.pdf is exempt, so m1/m1-toc.pdf to m5/m5-toc.pdf must themselves
            // be linked from one of the pages.
            foreach (var file in FilesBelow(sequenceDir).Where(f => !f.Equals(mainToc, StringComparison.InvariantCultureIgnoreCase) && !linkDictionaries.Any(links => links.ContainsKey(f))))
            {
                _engine.Reporting.AddFindingPdf(action, string.Empty, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_nees_missing_link"), false, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_missing_link_to") + file);
            }
            return;
        }
        // A named page that does not exist ends the check without a finding.
        if (!File.Exists(tocFile))
            return;

        PdfDocument doc;
        try
        {
            doc = PdfDocument.Load(_pdfium, tocFile);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, ex.Message);
            // A missing file is only logged; any other load failure goes to HandleError with the
            // success and error variables.
            if (!Common.PdfFileNotFound(ex, tocFile))
                _engine.HandleError(action, successTarget, errorTarget, true, string.Empty, "Document could not be opened: " + tocFile);
            return;
        }

        using (doc)
        {
            try
            {
                var folder = new FileInfo(tocFile).DirectoryName!;
                // The main page is expected one level above the module folder.
                var mainToc = Path.Combine(Path.GetDirectoryName(folder)!, "ctd-toc.pdf");
                // Broken and corrupt links are reported before hide_findings is checked, so they
                // appear even when findings are hidden.
                var hyperlinks = _context.GetHyperlinks(tocFile, doc, processMultiAction, caseSensitive, logger: _logger);
                foreach (var info in hyperlinks.Where(info => info.LinkType.HasFlag(LinkType.broken) || info.LinkType.HasFlag(LinkType.corrupt)))
                    _engine.ReportBrokenLink(action, info, tocFile);

                var links = _backboneManager.GetLinkDictionary(hyperlinks, folder, null, SequenceLink);
                if (hideFindings)
                    return;
                // A target counts as inside when its folder path starts with the module folder,
                // ignoring case. Each other target except the main page gives one finding per
                // link, so two links to one file give two findings.
                foreach (var info in links
                    .Where(kvp => !string.Equals(mainToc, kvp.Key, StringComparison.InvariantCultureIgnoreCase) &&
                                  !Path.GetDirectoryName(kvp.Key)!.StartsWith(folder, StringComparison.InvariantCultureIgnoreCase))
                    .SelectMany(kvp => kvp.Value))
                {
                    _engine.Reporting.AddFindingPdf(action, tocFile, tocFile, false, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_incorrect_link_to", info.TargetFile));
                }
                // Files ending in any of the five module page paths are exempt, which covers this
                // page itself. Every other file of the folder needs a key in links; for
                // m3/m3-toc.pdf, m3/32/doc.pdf must be linked from it.
                foreach (var file in FilesBelow(folder).Where(file => !Enumerable.Range(1, 5).Any(i => file.EndsWith(Path.Combine($"m{i}", $"m{i}-toc.pdf"))) && !links.ContainsKey(file)))
                {
                    _engine.Reporting.AddFindingPdf(action, tocFile, tocFile, false, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_missing_link_to") + file);
                }
            }
            catch (Exception ex)
            {
                // A failure while reading or matching links becomes one finding naming the page,
                // unless findings are hidden, and is logged either way.
                if (!hideFindings)
                    _engine.Reporting.AddFindingPdf(action, tocFile, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_could_not_get_hyperlinks"), true, tocFile);
                _logger.LogError(ex, "Could not process hyperlinks from {0}", tocFile);
            }
        }
    }
}
