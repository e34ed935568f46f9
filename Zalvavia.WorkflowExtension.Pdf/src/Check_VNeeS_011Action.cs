using Zalvavia.PDFiumCore;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System.IO;
using static Zalvavia.Workflow.Extension.Pdf.Common;

namespace Zalvavia.Workflow.Extension.Pdf;

public class Check_VNeeS_011Action : PdfiumAction, IWorkflowExtensionAction {

  public IEnumerable<string> Parameters { get; } = new HashSet<string>() { "toc_file", "ignore_file_list", "forbid_links_to_add_info" };

  public Check_VNeeS_011Action(IWorkflowEngine engine, IBackboneManager backboneManager, IPdfWorkflowContext context, ILogger<Check_VNeeS_011Action> logger)
    : base(engine, backboneManager, context, logger) { }

  public virtual string Id => ActionIds.Check_VNeeS_011.ToString();
  public virtual string Category => "PDFIUM";
  public string Subject => "Tables of Contents";
  public string Name => "Module TOC references (VNeeS_011)";
  public string LicenseKey => "PDF";

  public virtual void Execute(IWorkflowAction action, IActionParameters parameters) {
    var tocFile = parameters.GetParameterResolved("toc_file", false); // if empty, it will be the gtoc; otherwise, the p1-toc or similar to check
    var ignoreList = parameters.GetParameter("ignore_file_list", string.Empty);

    var hideFindings = _engine.BoolFromString(parameters.GetParameterResolved("hide_findings", false, "false")); // workflow option
    var forbidTocLinksToAddInfo = _engine.BoolFromString(parameters.GetParameterResolved("forbid_links_to_add_info", false, "false"));

    var processMultiAction = _engine.BoolFromString(parameters.GetParameter("process_multi_actions", "false"));
    var caseSensitive = parameters.GetParameterResolved("case_sensitive", false, string.Empty);
    var saveSuccessTo = parameters.GetParameterResolved("save_success_to", false, string.Empty).Trim();
    var saveErrorTo = parameters.GetParameterResolved("save_error_to", false, string.Empty).Trim();

    if (string.IsNullOrEmpty(tocFile)) {


      // Look over all files, find validity in all locations
      var sequencePath = new DirectoryInfo(_engine.GetVariable<string>("r_sequence_path_backslash"));
      var gtoc = Path.Combine(sequencePath.FullName, "gtoc.pdf");
      var relativePaths = Zalvavia.Workflow.Common.IO.EnumerateFiles(sequencePath.FullName, "*.*", SearchOption.AllDirectories, logger: _logger)
        .Where(file => !file.Equals(gtoc, StringComparison.InvariantCultureIgnoreCase))
        .ToHashSet(StringComparer.InvariantCultureIgnoreCase); // order is no importance, only existence is important

      // Typical to be found within: gtoc.pdf, p3e-toc.pdf, p1-toc.pdf, p2-toc.pdf, ...
      var sourcesOfLinks = new[] { "gtoc.pdf", Path.Combine("p3", "3e-gmo", "p3e-toc.pdf") }
        .Concat(Enumerable.Range(1, 6).Select(i => Path.Combine($"p{i}", $"p{i}-toc.pdf")))
        .Concat(new DirectoryInfo(sequencePath.FullName).EnumerateDirectories().Where(subDir => !subDir.Name.EndsWith("add-info", StringComparison.InvariantCultureIgnoreCase)).SelectMany(subDir => new[] { Path.Combine(subDir.FullName, "m2-toc.pdf"), Path.Combine(subDir.FullName, "m3-toc.pdf") })) // root of add-info (e.g. supplementquelle.pdf, anlagen-tablet.pdf) may contain links, but this should not be evaluated
        .Select(f => Path.Combine(sequencePath.FullName, f)) // relative names are joined to the sequence root; the m2 / m3 TOCs above are full paths already
        .Concat(_engine.GetVariable<string>("r_m2_m3_tocsies", string.Empty).Split('|', StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries))
        .Where(File.Exists);


      var linkDictionary = sourcesOfLinks.ToDictionary(f => f, f => {
        if (!PdfDocument.TryLoad(_pdfium, f, null, out var doc, out _))
          return new Dictionary<string, IEnumerable<LinkInfo>>();

        using (doc) {
          var childLinks = _context.GetHyperlinks(f, doc, processMultiAction, caseSensitive, logger: _logger);
          return Common.GetLinkDictionary(_backboneManager, childLinks, Path.GetDirectoryName(f), iLinkInfos: info => info.LinkType.HasFlag(LinkType.iseq) && !info.LinkType.HasFlag(LinkType.idoc) && !info.LinkType.HasFlag(LinkType.rooted));
        }
      }, StringComparer.InvariantCultureIgnoreCase);


      var bookmarkDictionary = sourcesOfLinks.ToDictionary(f => f, f => {
        if (!PdfDocument.TryLoad(_pdfium, f, null, out var doc, out _))
          return new Dictionary<string, IEnumerable<LinkInfo>>();

        using (doc) {
          var childBookmarks = _context.GetBookmarks(f, doc, processMultiAction, caseSensitive, logger: _logger);
          return Common.GetLinkDictionary(_backboneManager, childBookmarks, Path.GetDirectoryName(f), iLinkInfos: info => info.LinkType.HasFlag(LinkType.iseq) && !info.LinkType.HasFlag(LinkType.idoc) && !info.LinkType.HasFlag(LinkType.rooted));
        }
      }, StringComparer.InvariantCultureIgnoreCase);

      if (forbidTocLinksToAddInfo && !hideFindings) {
        foreach (var addInfoLinkInGToc in relativePaths.Where(file => file.Split(Path.DirectorySeparatorChar, StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries).Contains("add-info", StringComparer.InvariantCultureIgnoreCase)
                                                                                                              && (linkDictionary.ContainsKey(gtoc) && linkDictionary[gtoc].ContainsKey(file) || bookmarkDictionary.ContainsKey(gtoc) && bookmarkDictionary[gtoc].ContainsKey(file)))) {
          _engine.Reporting.AddFindingPdf(action, Path.GetFileName(tocFile), "gtoc.pdf should not have a link or bookmark to files in add-info", true, addInfoLinkInGToc);
        }
      }


      // VNeeS_011 and VNeeS_012 are executed with and without workflow option hideFindings. Therefore extra loops are implemented, to report findings ...
      foreach (var subject in relativePaths.Where(file => !file.Split(Path.DirectorySeparatorChar, StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries).Contains("add-info", StringComparer.InvariantCultureIgnoreCase) && (string.IsNullOrEmpty(ignoreList) || !_engine.IgnoreFile(file, ignoreList)) &&
                                                              linkDictionary.All(kvp => !kvp.Value.ContainsKey(file)) && bookmarkDictionary.All(kvp => !kvp.Value.ContainsKey(file)))) {
        _engine.Reporting.AddFindingPdf(action, tocFile, tocFile, false, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_missing_link_to") + subject);
      }
    } else {
      // VNeeS_011, VNeeS_012 special handling: Can be executed for modules (root paths of CM or CD) or eCTD (root path of m2, m3, p1-p6). In case of an eCTD, each file from gtoc.pdf to each p*.pdf toc is checked and compared.
      var baseFolder = Path.GetDirectoryName(tocFile);

      if (!Directory.Exists(baseFolder))
        return;

      var gtocExists = File.Exists(tocFile);
      var subject = _engine.GetVariable<string>("r_app_path"); // if gtoc does not exists, this should be supplemented ...
      if (!gtocExists)
        tocFile = Path.Combine(subject, "gtoc.pdf"); // if the p3-toc.pdf comes from xml, but does not exists and the gtoc.pdf (root of eCTD) exists, then 3e-gmo/p3e-toc.pdf should also be used ...

      var tocFilesToCheck = tocFile.Contains("p3-toc", StringComparison.InvariantCultureIgnoreCase) ? [tocFile, Path.Combine(baseFolder, "3e-gmo", "p3e-toc.pdf")] : new[] { tocFile };

      // Typical to be found within: gtoc.pdf, p3e-toc.pdf, pN-toc.pdf, m2-toc.pdf, m3-toc.pdf, ...
      var linkDictionary = tocFilesToCheck.ToDictionary(f => f, f => {
        if (!PdfDocument.TryLoad(_pdfium, f, null, out var doc, out _)) {
          if (string.Equals(f, tocFile)) {
            _engine.HandleError(action, saveSuccessTo, saveErrorTo, !hideFindings, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"), f);

            if (!string.IsNullOrEmpty(saveErrorTo))
              _engine.SetVariable<string>(saveErrorTo, "Could not open document");
          }

          return new Dictionary<string, IEnumerable<LinkInfo>>();
        }

        using (doc) {
          var childLinks = _context.GetHyperlinks(f, doc, processMultiAction, caseSensitive, logger: _logger);
          return Common.GetLinkDictionary(_backboneManager, childLinks, Path.GetDirectoryName(f), iLinkInfos: info => info.LinkType.HasFlag(LinkType.iseq) && !info.LinkType.HasFlag(LinkType.idoc) && !info.LinkType.HasFlag(LinkType.rooted));
        }
      }, StringComparer.InvariantCultureIgnoreCase); // if one of gtoc and p3en-gmo/p3e-toc are not valid, an empty dictionary is used


      // Typical to be found within: gtoc.pdf, p3e-toc.pdf, pN-toc.pdf, m2-toc.pdf, m3-toc.pdf, ...
      var bookmarkDictionary = tocFilesToCheck.ToDictionary(f => f, f => {
        if (!PdfDocument.TryLoad(_pdfium, f, null, out var doc, out _))
          return new Dictionary<string, IEnumerable<LinkInfo>>();

        using (doc) {
          var childBookmarks = _context.GetBookmarks(f, doc, processMultiAction, caseSensitive, logger: _logger);
          return Common.GetLinkDictionary(_backboneManager, childBookmarks, Path.GetDirectoryName(f), iLinkInfos: info => info.LinkType.HasFlag(LinkType.iseq) && !info.LinkType.HasFlag(LinkType.idoc) && !info.LinkType.HasFlag(LinkType.rooted));
        }
      }, StringComparer.InvariantCultureIgnoreCase); // if one of gtoc and p3en-gmo/p3e-toc are not valid, an empty dictionary is used


      if (forbidTocLinksToAddInfo && !hideFindings) {
        foreach (var (file, linkInfo) in linkDictionary.SelectMany(kvp => kvp.Value.Where(a => a.Key.Split(Path.DirectorySeparatorChar, StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries).Contains("add-info", StringComparer.InvariantCultureIgnoreCase))
          .SelectMany(kvp2 => kvp2.Value.Select(info => (kvp.Key, info))))) { // if both (gtoc and p3e-toc) point to something in add-info, it will be reported 2 times
          _engine.Reporting.AddFindingPdf(action, file, Path.GetFileName(file), true, "Found link pointing to document in add-info (which is not allowed): " + linkInfo.TargetFile);
        }

        foreach (var (file, linkInfo) in bookmarkDictionary.SelectMany(kvp => kvp.Value.Where(a => a.Key.Split(Path.DirectorySeparatorChar, StringSplitOptions.TrimEntries | StringSplitOptions.RemoveEmptyEntries).Contains("add-info", StringComparer.InvariantCultureIgnoreCase))
          .SelectMany(kvp2 => kvp2.Value.Select(info => (kvp.Key, info))))) {
          _engine.Reporting.AddFindingPdf(action, file, Path.GetFileName(file), true, "Found bookmark pointing to document in add-info (which is not allowed): " + linkInfo.TargetFile);
        }
      }

      // Module tocs and all m2-toc and m3-toc files of the application are not expected to be referenced
      var modTocs = Enumerable.Range(1, 6).Select(i => Path.Combine(subject, $"p{i}", $"p{i}-toc.pdf"))
        .Concat(new[] { Path.Combine(subject, "p3", "3e-gmo", "p3e-toc.pdf") })
        .Concat(new DirectoryInfo(subject).EnumerateDirectories().Where(subdir => !subdir.Name.EndsWith("add-info", StringComparison.InvariantCultureIgnoreCase)).SelectMany(subdir => new[] { Path.Combine(subdir.FullName, "m2-toc.pdf"), Path.Combine(subdir.FullName, "m3-toc.pdf") }))
        .ToHashSet(StringComparer.InvariantCultureIgnoreCase);


      if (gtocExists) {
        foreach (var relativePath in Zalvavia.Workflow.Common.IO.EnumerateFiles(baseFolder, "*.*", SearchOption.AllDirectories, logger: _logger).Where(file => !linkDictionary.Any(kvp => kvp.Value.ContainsKey(file)) && !bookmarkDictionary.Any(kvp => kvp.Value.ContainsKey(file)) && !modTocs.Contains(file))) { // should be a valid check, as from all sources accessible by massfiles are checked for links and bookmarks (no exceptions)
          _engine.Reporting.AddFindingPdf(action, tocFile, tocFile, false, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_missing_link_to") + relativePath);
        }
      }
    }
  }
}
