/*
 * Determines a PDF's version from its file header and its catalog and compares it with an accepted
 * list. Execute resets the output variables, with success starting at "true", skips ignored files,
 * loads the document through the shared context and reads both version strings. In the default
 * mode it picks one version string with the spec_versions pattern and reports it when version_list
 * does not contain it. With header_and_catalog set, it reports any difference between header and
 * catalog instead. Findings name the file or the custom report text, and a failed check sets the
 * success variable to "false".
 */
using System.Text.RegularExpressions;
using Zalvavia.PDFiumCore;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using static Zalvavia.Workflow.Extension.Pdf.Common;

namespace Zalvavia.Workflow.Extension.Pdf;

/// <summary>
/// Check for pdf file version.
/// </summary>
public class CheckVersionAction : PdfiumAction, IWorkflowExtensionAction
{
    /// <inheritdoc/>
    public CheckVersionAction(
        IWorkflowEngine engine,
        IBackboneManager backboneManager,
        IPdfWorkflowContext context,
        ILogger<CheckVersionAction> logger)
        : base(engine, backboneManager, context, logger)
    {
    }

    /// <summary>
    /// Initialize <see cref="IEnumerable{T}"/> of parameter names.
    /// </summary>
    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "pdf",
        "ignore_file_list",
        "version_list",
        "show_ignored",
        "header_and_catalog",
        "hide_findings",
        "save_result_to",
        "report_text",
        "save_success_to",
        "save_error_to",
    };

    /// <inheritdoc />

    public virtual string Id => ActionIds.CheckVersion.ToString();

    /// <inheritdoc />
    public virtual string Category => "PDFIUM";

    /// <inheritdoc />
    public string Subject => "Misc";

    /// <inheritdoc />
    public string Name => "Version Check";

    /// <inheritdoc />
    public string LicenseKey => "PDF";

    /// <inheritdoc />
    public virtual void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        // spec_versions and fallback_version are read here although Parameters does not list them.
        // spec_versions defaults to a pattern of digits, a dot and digits, so "1.7" matches and
        // "1.7.1" does not.
        var file = parameters.GetParameterResolvedEx("pdf");
        var ignoredFiles = parameters.GetParameter("ignore_file_list", string.Empty);
        var versionListResolved = parameters.GetParameterResolved("version_list");
        var showIgnored = _engine.BoolFromString(parameters.GetParameter("show_ignored", "false"));
        var hideFindings = _engine.BoolFromString(parameters.GetParameterResolved("hide_findings", false, "false"));
        var resultVar = parameters.GetParameterResolved("save_result_to", false, string.Empty).Trim();
        var reportText = parameters.GetParameterResolved("report_text", false, string.Empty).Trim();
        var successVar = parameters.GetParameterResolved("save_success_to", false, string.Empty).Trim();
        var errorVar = parameters.GetParameterResolved("save_error_to", false, string.Empty).Trim();
        var specVers = parameters.GetParameterResolved("spec_versions", false, @"^[0-9]+\.[0-9]+$").Trim();
        var fallbackVersion = parameters.GetParameterResolved("fallback_version", false, string.Empty).Trim();
        var useHeaderAndCatalog = _engine.BoolFromString(parameters.GetParameterResolved("header_and_catalog", false, "false"));

        // Initialize parameters and do some guessing for non-optional ones
        if (file is null)
        {
            file = string.Empty;
        }

        if (versionListResolved is null)
        {
            versionListResolved = string.Empty;
        }

        // Erase all output variables first
        if (!string.IsNullOrEmpty(resultVar))
        {
            _engine.SetVariable(resultVar, string.Empty);
        }

        // Success starts as "true" and is set to "false" only by a load failure or a failed check
        // below.
        if (!string.IsNullOrEmpty(successVar))
        {
            _engine.SetVariable(successVar, "true");
        }

        if (!string.IsNullOrEmpty(errorVar))
        {
            _engine.SetVariable(errorVar, string.Empty);
        }

        var implIndex = parameters.GetImplementationIndex();

        // Ignored documents return with success still "true".
        if (_context.IgnoreThisDocument(action, implIndex, false, file, ignoredFiles, showIgnored, _logger))
        {
            return;
        }

        // Because of the default, spec_versions is empty only when it is given but resolves to
        // whitespace; that case is reported as an error before the document is loaded.
        if (string.IsNullOrEmpty(specVers))
        {
            _engine.HandleError(
                action,
                successVar,
                errorVar,
                !hideFindings,
                string.Empty,
                $"Missing value for spec_versions");
            return;
        }

        PdfDocument doc;

        try
        {
            doc = _context.LoadPdfFile(_compatMode, file, null, null);
        }
        catch (Exception ex)
        {
            _logger.LogError(ex, ex.Message);
            // For a missing file, only the success variable is set to "false". Other failures go
            // through HandleError with the success variable and an empty error variable name. In
            // both cases the error variable then receives the same message.
            if (!ex.PdfFileNotFound(file))
            {
                _engine.HandleError(
                    action,
                    successVar,
                    string.Empty,
                    !hideFindings,
                    _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"),
                    file);
            }
            else if (!string.IsNullOrEmpty(successVar))
            {
                _engine.SetVariable(successVar, "false");
            }

            if (!string.IsNullOrEmpty(errorVar))
            {
                _engine.SetVariable(errorVar, "Could not open document");
            }

            return;
        }

        using (doc)
        {
            string foundVersionString;

            // read the version from the file header; if that fails, take the version the document reports
            string fileVersionString = null;
            // Any exception from reading the header is discarded; a null or empty header result
            // falls back to the version string the loaded document reports.
            try
            {
                fileVersionString = PdfiumLib.ReadFileVersion(file);
            }
            catch
            {
            }

            if (string.IsNullOrEmpty(fileVersionString))
            {
                fileVersionString = doc.GetFileVersionString();
            }

            var catalogVersionString = doc.GetCatalogVersionString();

            // In this mode the found value combines both sources, so header "1.4" and catalog
            // "1.7" give "1.4,1.7"; with no catalog version it is just the header.
            if (useHeaderAndCatalog)
            {
                foundVersionString = fileVersionString;
                if (!string.IsNullOrEmpty(catalogVersionString))
                {
                    foundVersionString += "," + catalogVersionString;
                }
            }
            else
            {
                // When neither string matches the pattern, fallback_version is used if given,
                // otherwise the header string even though it did not match.
                if (!Regex.IsMatch(fileVersionString, specVers) && !Regex.IsMatch(catalogVersionString, specVers))
                {
                    if (!string.IsNullOrEmpty(fallbackVersion))
                    {
                        foundVersionString = fallbackVersion;
                    }
                    else
                    {
                        foundVersionString = fileVersionString;
                    }
                }
                else if (!Regex.IsMatch(fileVersionString, specVers) && Regex.IsMatch(catalogVersionString, specVers))
                {
                    foundVersionString = catalogVersionString;
                }
                else if (Regex.IsMatch(fileVersionString, specVers) && !Regex.IsMatch(catalogVersionString, specVers))
                {
                    foundVersionString = fileVersionString;
                }
                else
                {
                    // Both strings match here, so both are parsed as Version. The header wins only
                    // when it compares greater: header "1.4" with catalog "1.7" yields "1.7", and
                    // equal versions yield the catalog string, which holds the same value.
                    var fileVersion = new Version(fileVersionString);
                    var catalogVersion = new Version(catalogVersionString);

                    if (fileVersion.CompareTo(catalogVersion) == 1)
                    {
                        foundVersionString = fileVersionString;
                    }
                    else
                    {
                        foundVersionString = catalogVersionString;
                    }
                }
            }

            // Stored before the check, so the variable holds the found version whether or not the
            // check accepts it.
            if (!string.IsNullOrEmpty(resultVar))
            {
                _engine.SetVariable(resultVar, foundVersionString);
            }

            if (useHeaderAndCatalog)
            {
                // A finding needs a catalog version that differs from the header by ordinal
                // comparison; version_list is not consulted in this mode.
                if (!string.IsNullOrEmpty(catalogVersionString) && !string.Equals(fileVersionString, catalogVersionString, StringComparison.Ordinal))
                {
                    if (!hideFindings && string.IsNullOrEmpty(reportText))
                    {
                        _engine.Reporting.AddFindingPdf(action, file, string.Empty, false, file, foundVersionString);
                    }

                    if (!hideFindings && !string.IsNullOrEmpty(reportText))
                    {
                        _engine.Reporting.AddFindingPdf(action, file, string.Empty, false, reportText);
                    }

                    if (!string.IsNullOrEmpty(successVar))
                    {
                        _engine.SetVariable(successVar, "false");
                        return;
                    }
                }
            }
            else
            {
                // version_list is split on commas and compared exactly, without trimming. "1.4,
                // 1.7" gives the entries "1.4" and " 1.7", and "1.7" does not match the second. An
                // empty list yields one empty entry, so every non-empty version is reported.
                if (!versionListResolved.Split(',').Contains(foundVersionString))
                {
                    if (!hideFindings && string.IsNullOrEmpty(reportText))
                    {
                        _engine.Reporting.AddFindingPdf(action, file, string.Empty, false, file, foundVersionString);
                    }

                    if (!hideFindings && !string.IsNullOrEmpty(reportText))
                    {
                        _engine.Reporting.AddFindingPdf(action, file, string.Empty, false, reportText);
                    }

                    if (!string.IsNullOrEmpty(successVar))
                    {
                        _engine.SetVariable(successVar, "false");
                    }
                }
            }
        }
    }
}
