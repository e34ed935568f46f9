/*
 * Checks a PDF's fonts and records the result in a workflow variable, in the report, or in both.
 * The check_type parameter picks one of three paths. "no_fonts" reports when no embedded page
 * fonts are found, "list_all" lists every font, and the other values list fonts that are
 * non-standard and filtered by embedding status. Execute first clears the result variable and asks
 * the context whether to skip the document. It then loads the PDF, which is disposed at the end of
 * the method, and gets the font list and encryption state before taking one path.
 */
using Microsoft.Extensions.Logging;
using Zalvavia.PDFiumCore;
using static Zalvavia.PDFiumCore.Extensions;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Backbones;
using IWorkflowExtensionAction = Zalvavia.Workflow.Engine.ExtensionContracts.v1.IWorkflowExtensionAction;

namespace Zalvavia.Workflow.Extension.Pdf;

public class FindNonStandardFontsAction(
    IWorkflowEngine engine,
    IBackboneManager backboneManager,
    IPdfWorkflowContext context,
    ILogger<FindNonStandardFontsAction> logger)
    : PdfiumAction(engine, backboneManager, context, logger), IWorkflowExtensionAction
{
    private static readonly string[] _embeddedKeys = new[] { "FontFile", "FontFile2", "FontFile3" };

    public virtual string Id => ActionIds.FindNonStandardFonts.ToString();

    public virtual string Category => "PDFIUM";

    public string Subject => "Misc";

    public string Name => "Fonts, non standard";

    public string LicenseKey => "PDF";

    public IEnumerable<string> Parameters { get; } = new HashSet<string> { "pdf", "ignore_file_list", "valid_fonts_list", "check_type", "show_ignored", "pdf_a_compliance", "hide_findings", "save_result_to", "report_text" };

    public virtual void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var file = parameters.GetParameterResolvedEx("pdf") ?? string.Empty;
        var ignoreFileList = parameters.GetParameter("ignore_file_list");
        var validFontsList = parameters.GetParameterResolved("valid_fonts_list") ?? string.Empty;
        // When pdf_a_compliance is true, standard fonts also count as findings in the filtered
        // path, because the IsStandard test is bypassed.
        var enforcePDFA = _engine.BoolFromString(parameters.GetParameterResolved("pdf_a_compliance", false, "false"));
        var checkType = parameters.GetParameterResolved("check_type") ?? string.Empty;
        var showIgnored = _engine.BoolFromString(parameters.GetParameter("show_ignored", "false"));
        var findingOnly = _engine.BoolFromString(parameters.GetParameterResolved("hide_findings", false, "false"));
        var saveVariableResult = parameters.GetParameterResolved("save_result_to", false, string.Empty).Trim();
        var report = parameters.GetParameterResolved("report_text", false, string.Empty).Trim();

        // Clearing the result variable first means every early return below leaves it empty.
        if (!string.IsNullOrEmpty(saveVariableResult))
        {
            _engine.SetVariable(saveVariableResult, string.Empty);
        }

        // When the context says to ignore this document, nothing is loaded or reported.
        if (_context.IgnoreThisDocument(action, parameters.GetImplementationIndex(), true, file, ignoreFileList, showIgnored))
        {
            return;
        }

        PdfDocument? pdf;

        try
        {
            pdf = _context.LoadPdfFile(_compatMode, file);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, ex.Message);

            // A load failure that PdfFileNotFound recognises as a missing file is only logged. Any
            // other failure goes through HandleError, with reporting suppressed when hide_findings
            // is set.
            if (!Common.PdfFileNotFound(ex, file))
            {
                _engine.HandleError(
                    action,
                    string.Empty,
                    string.Empty,
                    !findingOnly,
                    _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"),
                    file
                    );
            }

            return;
        }
        using var document = pdf;
        var fonts = _context.GetFonts(file, document, out var hasEmbeddedPageFonts);
        // A document counts as encrypted here only if it is encrypted and also uses non-standard
        // security or failed its password.
        var hasEncryption = document.IsEncrypted() && (document.HasNonStandardSecurity() || document.PasswordFailed());

        // "no_fonts" is compared case-sensitively, unlike the other modes. An encrypted document
        // skips this branch and falls through. Because "no_fonts" enables neither flag at 126, it
        // then ends with no finding.
        if (checkType.Equals("no_fonts") && !hasEncryption)
        {
            // A finding is made only when GetFonts reported no embedded page fonts. If fonts were
            // found, the branch returns without recording anything.
            if (!hasEmbeddedPageFonts)
            {
                if (!findingOnly && string.IsNullOrEmpty(report))
                {
                    _engine.Reporting.AddFindingPdf(action, file, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_without_text"), false, file);
                }

                if (!findingOnly && !string.IsNullOrEmpty(report))
                {
                    _engine.Reporting.AddFindingPdf(action, file, string.Empty, false, report);
                }

                if (!string.IsNullOrEmpty(saveVariableResult))
                {
                    _engine.SetVariable(saveVariableResult, "[no fonts]");
                }
            }

            return;
        }
        else if (!fonts.Any())
        {
            return;
        }
        else if (checkType.Equals("list_all", StringComparison.InvariantCultureIgnoreCase))
        {
            // Each font becomes one bracketed entry, and the page number is shifted to be 1-based.
            // For example, a subset, non-embedded font "Arial" on page index 0 gives
            // "[Arial,Subset,1]".
            var matches = string.Join(' ', fonts.Select(info => $"[{info.Name}{(info.IsSubset ? ",Subset" : string.Empty)}{(info.IsEmbedded ? ",Embedded" : string.Empty)},{(info.Page + 1)}]"));

            if (!string.IsNullOrEmpty(saveVariableResult))
            {
                _engine.SetVariable(saveVariableResult, matches);
            }

            if (!findingOnly)
            {
                _engine.Reporting.AddFindingPdf(action, file, string.Empty, false, file, matches);
            }

            return;
        }
        else
        {
            // A check_type matching none of these names leaves both flags false. The filter then
            // drops every font, and the method returns at the empty check.
            var showEmbedded = checkType.Equals("embedded", StringComparison.InvariantCultureIgnoreCase) || checkType.Equals("both", StringComparison.InvariantCultureIgnoreCase);
            var showNotEmbedded = checkType.Equals("not_embedded", StringComparison.InvariantCultureIgnoreCase) || checkType.Equals("both", StringComparison.InvariantCultureIgnoreCase);
            // A font is kept when it is non-standard (or PDF/A is enforced), its embedding status
            // is selected, and its name does not occur within the valid_fonts_list text. That last
            // test is a case-insensitive substring match on the whole list string, so with
            // "Arial,Courier" the names "arial" and "Cour" are both excluded.
            var matches = string.Join(' ',
                    fonts
                        .Where(info => (!info.IsStandard || enforcePDFA) && (info.IsEmbedded ? showEmbedded : showNotEmbedded) && !validFontsList.Contains(info.Name, StringComparison.InvariantCultureIgnoreCase))
                        .Select(info => $"[{info.Name}{(info.IsSubset ? ",Subset" : string.Empty)}]")
                        );

            if (string.IsNullOrEmpty(matches))
            {
                return;
            }
            if (!string.IsNullOrEmpty(saveVariableResult))
            {
                _engine.SetVariable(saveVariableResult, matches);
                // report_text is resolved again after the result variable is written, so this
                // second resolution runs against the updated variable.
                report = parameters.GetParameterResolved("report_text", false, string.Empty).Trim();
            }
            // The two report calls are exclusive. Without report_text the file name is passed
            // along with the matches; otherwise the report text replaces them.
            if (!findingOnly && string.IsNullOrEmpty(report))
            {
                _engine.Reporting.AddFindingPdf(action, file, string.Empty, false, file, matches);
            }
            if (!findingOnly && !string.IsNullOrEmpty(report))
            {
                _engine.Reporting.AddFindingPdf(action, file, string.Empty, false, report);
            }
        }
    }
}
