/*
 * Detects whether a PDF's catalog Metadata entry matches a regular expression, which by default is
 * "pdfaid". A match sets the result variable to "true" and adds a PDF/A finding. Execute first
 * sets the result to "false", checks whether the document is ignored, and then loads it. Load
 * failures go to HandleError and the error variable. Failures while reading the metadata are
 * logged and written into the result variable with a leading "!".
 */
using Zalvavia.PDFiumCore;
using static Zalvavia.PDFiumCore.Extensions;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System.Text.RegularExpressions;
using IWorkflowExtensionAction = Zalvavia.Workflow.Engine.ExtensionContracts.v1.IWorkflowExtensionAction;

namespace Zalvavia.Workflow.Extension.Pdf;

public class FindPDFSubTypeAction(
    IWorkflowEngine engine,
    IBackboneManager backboneManager,
    IPdfWorkflowContext context,
    ILogger<FindPDFSubTypeAction> logger)
    : PdfiumAction(engine, backboneManager, context, logger), IWorkflowExtensionAction
{
    public virtual string Id => ActionIds.FindPDFSubType.ToString();

    public virtual string Category => "PDFIUM";

    public string Subject => "Misc";

    public string Name => "PDF/A detection (and other subtypes)";

    public string LicenseKey => "PDF";

    public IEnumerable<string> Parameters { get; } = new HashSet<string> { "pdf", "ignore_file_list", "show_ignored", "regex_pdf_subtype", "hide_findings", "save_result_to", "report_text" };

    public virtual void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var file = parameters.GetParameterResolvedEx("pdf") ?? string.Empty;
        var ignoreFileList = parameters.GetParameter("ignore_file_list");
        var showIgnored = _engine.BoolFromString(parameters.GetParameter("show_ignored", "false"));
        var regexPDFSubtype = parameters.GetParameterResolved("regex_pdf_subtype", false, string.Empty);
        var findingOnly = _engine.BoolFromString(parameters.GetParameterResolved("hide_findings", false, "false"));
        var saveVariableResult = parameters.GetParameterResolved("save_result_to", false, string.Empty).Trim();
        var report = parameters.GetParameterResolved("report_text", false, string.Empty).Trim();
        var saveVariableSuccess = parameters.GetParameterResolved("save_success_to", false, string.Empty).Trim();
        var saveVariableErrors = parameters.GetParameterResolved("save_error_to", false, string.Empty).Trim();

        // The "false" written here is what every early return and every non-matching document
        // leave behind.
        if (!string.IsNullOrEmpty(saveVariableResult))
        {
            _engine.SetVariable(saveVariableResult, "false");
        }

        // An empty or missing regex_pdf_subtype falls back to "pdfaid".
        if (string.IsNullOrEmpty(regexPDFSubtype))
        {
            regexPDFSubtype = @"pdfaid";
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

            // A missing file is only logged. Other load failures are passed to HandleError with
            // the success and error variable names. The error variable then receives a fixed
            // message in both cases.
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

            if (!string.IsNullOrEmpty(saveVariableErrors))
            {
                _engine.SetVariable(saveVariableErrors, "Could not open document");
            }

            return;
        }

        using var document = pdf;

        try
        {
            // A missing catalog or Metadata entry yields an empty string, which the default
            // pattern does not match.
            var metaDataCatalog = document.GetCatalog()?.GetStringValue("Metadata") ?? string.Empty;

            // Regex.IsMatch is unanchored and case-sensitive, so "pdfaid" matches anywhere in the
            // metadata text but not "PDFAID".
            if (Regex.IsMatch(metaDataCatalog, regexPDFSubtype))
            {
                if (!string.IsNullOrEmpty(saveVariableResult))
                {
                    _engine.SetVariable(saveVariableResult, "true");
                    // report_text is read again after the result variable becomes "true", so the
                    // resolution happens after that write.
                    report = parameters.GetParameterResolved("report_text", false, string.Empty).Trim();
                }

                // Both branches report the same localized message. The last argument is the file
                // name when no report text is set, and the report text otherwise.
                if (!findingOnly && string.IsNullOrEmpty(report))
                {
                    _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_is_pdfa")
                        , false, false, false, file);
                }

                if (!findingOnly && !string.IsNullOrEmpty(report))
                {
                    _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_is_pdfa")
                        , false, false, false, report);
                }
            }
        }
        catch (Exception ex)
        {
            // An exception while reading or matching leaves the document reported as nothing. The
            // result variable receives "!" followed by the exception message instead of "true" or
            // "false".
            _logger.LogError(ex, "Error in PDF/A detection: {0}", file);

            _engine.SetVariable(saveVariableResult, "!" + ex.Message);
        }
    }
}
