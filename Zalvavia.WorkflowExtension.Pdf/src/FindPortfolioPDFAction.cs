/*
 * Examines a PDF in two stages: first whether it is a portfolio, then whether it carries
 * attachments with disallowed file names. A portfolio is recognised by a catalog extension with a
 * numeric ExtensionLevel and BaseVersion "1.7", together with a Collection dictionary in the
 * catalog. When both are present, "portfolio" is recorded and the method returns. Otherwise,
 * unless find_portfolios_only is set, attachment names are matched against
 * invalid_embedded_file_types. Any matches are written comma-separated to the result variable and
 * reported. As in the sibling actions, the result variable is cleared first and ignored or
 * unloadable documents end the method early.
 */
using Zalvavia.PDFiumCore;
using static Zalvavia.PDFiumCore.Extensions;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System.Text.RegularExpressions;
using IWorkflowExtensionAction = Zalvavia.Workflow.Engine.ExtensionContracts.v1.IWorkflowExtensionAction;

namespace Zalvavia.Workflow.Extension.Pdf;

public class FindPortfolioPDFAction(
    IWorkflowEngine engine,
    IBackboneManager backboneManager,
    IPdfWorkflowContext context,
    ILogger<FindPortfolioPDFAction> logger)
    : PdfiumAction(engine, backboneManager, context, logger), IWorkflowExtensionAction
{
    public virtual string Id => ActionIds.FindPortfolioPDF.ToString();

    public virtual string Category => "PDFIUM";

    public string Subject => "Misc";

    public string Name => "Portfolio detection";

    public string LicenseKey => "PDF";

    public IEnumerable<string> Parameters { get; } = new HashSet<string> { "pdf", "ignore_file_list", "show_ignored", "find_portfolios_only", "invalid_embedded_file_types", "hide_findings", "save_result_to", "report_text" };

    public virtual void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var file = parameters.GetParameterResolvedEx("pdf") ?? string.Empty;
        var ignoreFileList = parameters.GetParameter("ignore_file_list");
        var showIgnored = _engine.BoolFromString(parameters.GetParameter("show_ignored", "false"));
        var onlyPortfolios = _engine.BoolFromString(parameters.GetParameter("find_portfolios_only", "false"));
        // The default ".+" matches any non-empty attachment name, so by default every named
        // attachment counts as invalid.
        var regexFileTypesEmbedded = parameters.GetParameter("invalid_embedded_file_types", ".+");
        var findingOnly = _engine.BoolFromString(parameters.GetParameterResolved("hide_findings", false, "false"));
        var saveVariableResult = parameters.GetParameterResolved("save_result_to", false, string.Empty).Trim();
        var report = parameters.GetParameterResolved("report_text", false, string.Empty).Trim();
        var saveVariableSuccess = parameters.GetParameterResolved("save_success_to", false, string.Empty).Trim();
        var saveVariableErrors = parameters.GetParameterResolved("save_error_to", false, string.Empty).Trim();

        // An empty parameter value is treated like a missing one and also becomes ".+".
        if (string.IsNullOrEmpty(regexFileTypesEmbedded))
        {
            regexFileTypesEmbedded = ".+";
        }

        // Clearing the variable first means ignored documents, load failures and clean documents
        // all end with an empty result.
        if (!string.IsNullOrEmpty(saveVariableResult))
        {
            _engine.SetVariable(saveVariableResult, string.Empty);
        }

        if (_context.IgnoreThisDocument(action, parameters.GetImplementationIndex(), true, file, ignoreFileList, showIgnored, _logger))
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

            // Missing files are only logged. Other load failures are reported through HandleError
            // unless hide_findings is set.
            if (!Common.PdfFileNotFound(ex, file))
            {
                _engine.HandleError(
                    action,
                    saveVariableSuccess,
                    saveVariableErrors,
                    !findingOnly,
                    _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"),
                    file
                    );
            }

            return;
        }

        using var document = pdf;
        // This is the catalog's Extensions dictionary, keyed by developer prefix. It is null when
        // the catalog or the entry is absent, which skips the portfolio test.
        var extensions = document.GetCatalog()?.GetDictionaryValue("Extensions");

        if (extensions != null)
        {
            // Entries for which GetDictionaryValue returns null are dropped before the Cast, so
            // the Cast only sees dictionaries.
            var extensionList = extensions
                .GetKeys()
                .Select(key => extensions.GetDictionaryValue(key))
                .Where(ext => ext != null)
                .Cast<PdfDictionary>();

            // A single qualifying extension is enough: its ExtensionLevel must resolve to a number
            // and its BaseVersion name must equal "1.7" exactly.
            if (extensionList.Any(ext => (ext.GetValue("ExtensionLevel")?.Resolve()?.GetObjectType() == PdfObjectType.Number) && string.Equals("1.7", ext.GetNameValue("BaseVersion"))))
            {
                // The extension alone does not mark a portfolio. Without a Collection dictionary
                // the method falls through to the attachment check.
                if (document.GetCatalog()?.GetDictionaryValue("Collection") != null)
                {
                    if (!string.IsNullOrEmpty(saveVariableResult))
                    {
                        _engine.SetVariable(saveVariableResult, "portfolio");
                    }

                    if (!findingOnly && string.IsNullOrEmpty(report))
                    {
                        _engine.Reporting.AddFindingPdf(action, file, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_portfolio_found"), false, file);
                    }

                    if (!findingOnly && !string.IsNullOrEmpty(report))
                    {
                        _engine.Reporting.AddFindingPdf(action, file, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_portfolio_found"), false, report);
                    }

                    // Returning here means a portfolio's attachments are never matched against the
                    // file-type pattern.
                    return;
                }
            }
        }

        // With find_portfolios_only set, non-portfolio documents end here and the result stays
        // empty.
        if (onlyPortfolios)
        {
            return;
        }

        // The match is unanchored. For example, the pattern "\.exe" catches both "setup.exe" and
        // "setup.exe.txt". The array is built once because it is used for the empty test, the
        // variable and the report.
        var invalidAttachments = document
                .EnumerateAttachments()
                .Select(a => a.GetFileName())
                .Where(n => Regex.IsMatch(n, regexFileTypesEmbedded))
                .ToArray();

        if (!invalidAttachments.Any())
        {
            return;
        }

        // For example, matches "a.exe" and "b.js" are stored as "a.exe,b.js".
        if (!string.IsNullOrEmpty(saveVariableResult))
        {
            _engine.SetVariable(saveVariableResult, string.Join(',', invalidAttachments));
        }

        if (!findingOnly && string.IsNullOrEmpty(report))
        {
            _engine.Reporting.AddFindingPdf(action, file, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_invalid_attachments_found"), true, file, string.Join(',', invalidAttachments));
        }

        if (!findingOnly && !string.IsNullOrEmpty(report))
        {
            // This branch uses the invalid attachments message key; the report text stands in
            // for the finding columns.
            _engine.Reporting.AddFindingPdf(action, file, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_invalid_attachments_found"), true, report);
        }
    }
}
