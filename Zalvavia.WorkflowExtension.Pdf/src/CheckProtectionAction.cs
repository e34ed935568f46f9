/*
 * Checks a loaded PDF's encryption and permission flags against the flags named in check_mode and
 * reports each restriction found. Execute reads the parameters, lets the shared context skip
 * ignored files and loads the document through that context. It first handles documents that
 * cannot be opened without a password, then builds a string of localized violation texts with
 * CheckApplicablePermissions. That string goes to the optional result variable, after a password
 * marker when one applies, and becomes a finding under the file name or the custom report text
 * unless findings are hidden.
 */
using Zalvavia.PDFiumCore;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using static Zalvavia.Workflow.Extension.Pdf.Common;

namespace Zalvavia.Workflow.Extension.Pdf;

/// <summary>
/// Check for pdf document protections.
/// </summary>
public partial class CheckProtectionAction : PdfiumAction, IWorkflowExtensionAction
{
    /// <inheritdoc/>
    public CheckProtectionAction(
        IWorkflowEngine engine,
        IBackboneManager backboneManager,
        IPdfWorkflowContext context,
        ILogger<CheckProtectionAction> logger)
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
        "check_mode",
        "show_ignored",
        "hide_findings",
        "save_result_to",
        "report_text",
    };

    /// <inheritdoc />
    public virtual string Id => ActionIds.CheckProtection.ToString();

    /// <inheritdoc />
    public virtual string Category => "PDFIUM";

    /// <inheritdoc />
    public string Subject => "Protection";

    /// <inheritdoc />
    public string Name => "Analyze all protection types";

    /// <inheritdoc />
    public string LicenseKey => "PDF";

    /// <summary>
    /// Returns true only when every bit of the requested permission, after Constrain adjusts it for
    /// the security handler revision, is also set in the document's permissions; one missing bit
    /// makes the check fail.
    /// </summary>
    private bool CheckApplicablePermissions(PdfPermissions permissions, int securityHandlerRevision, PdfPermissions check)
    {
        check = check.Constrain(securityHandlerRevision);
        return (permissions & check) == check;
    }

    /// <inheritdoc />
    public virtual void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        // pdf and check_mode have no defaults and may come back null; the optional parameters
        // default to empty strings or "false". The variable name and report text are trimmed, so
        // whitespace alone counts as unset.
        var file = parameters.GetParameterResolvedEx("pdf");
        var ignoredFiles = parameters.GetParameter("ignore_file_list", string.Empty);
        var checkMode = parameters.GetParameterResolved("check_mode");
        var showIgnored = _engine.BoolFromString(parameters.GetParameter("show_ignored", "false"));
        var hideFindings = _engine.BoolFromString(parameters.GetParameterResolved("hide_findings", false, "false"));
        var resultVar = parameters.GetParameterResolved("save_result_to", false, string.Empty).Trim();
        var reportText = parameters.GetParameterResolved("report_text", false, string.Empty).Trim();

        // Initialize parameters and do some guessing for non-optional ones
        if (file is null)
        {
            file = string.Empty;
        }

        if (checkMode is null)
        {
            checkMode = string.Empty;
        }

        // Clears the result variable before any early return, so an ignored file, a load failure
        // or an unparsable check mode leaves it empty rather than holding a value from an earlier
        // run.
        if (!string.IsNullOrEmpty(resultVar))
        {
            _engine.SetVariable(resultVar, string.Empty);
        }

        var implIndex = parameters.GetImplementationIndex();

        // Ignored documents end the action here, before the file is loaded.
        if (_context.IgnoreThisDocument(action, implIndex, false, file, ignoredFiles, showIgnored, _logger))
        {
            return;
        }

        PdfDocument doc;

        try
        {
            doc = _context.LoadPdfFile(_compatMode, file, null, null);
        }
        catch (Exception ex)
        {
            // A missing file is only logged. Any other load failure is also reported as an
            // unopenable document, shown unless findings are hidden, with empty success and error
            // variable names.
            _logger.LogError(ex, ex.Message);
            if (!ex.PdfFileNotFound(file))
            {
                _engine.HandleError(
                    action,
                    string.Empty,
                    string.Empty,
                    !hideFindings,
                    _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_pdf_corrupted_or_invalid", "Document(s) could not be opened"),
                    file);
            }
            return;
        }

        using (doc)
        {
            // A password counts as needed only for encrypted documents that use non-standard
            // security or whose password attempt failed; an encrypted document that opened
            // normally does not count.
            var needsPassword = doc.IsEncrypted() && (doc.HasNonStandardSecurity() || doc.PasswordFailed());
            var hasOwnerPassword = doc.HasOwnerPasswordSet();
            var permissions = doc.GetPermissions();
            var svRevision = doc.GetSecurityHandlerRevision();

            // check_mode must parse as CheckMode, and a value that does not parse ends the action
            // with no finding; the flags that are set are then tested one by one with HasFlag.
            if (!Enum.TryParse(checkMode, out CheckMode checkModeEnum))
            {
                return;
            }

            var reportResult = string.Empty;

            // Reached only when cannot_open is requested. Documents with non-standard security are
            // also recorded in the context with their page count and marked as corrupt.
            if (needsPassword && checkModeEnum.HasFlag(CheckMode.cannot_open))
            {
                if (doc.HasNonStandardSecurity())
                {
                    _context.AddNonStandardSecurityFile(file, doc.GetPageCount());
                    _context.AddCorruptFileInfo(file, true);
                }

                if (!string.IsNullOrEmpty(resultVar))
                {
                    // The marker goes into reportResult, which is written to the result variable
                    // later together with any violations.
                    reportResult = "[Open Password]";
                }

                // Exactly one of these two findings is added: under the file name when report_text
                // is empty, otherwise under report_text.
                if (!hideFindings && string.IsNullOrEmpty(reportText))
                {
                    _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_document_requires_password"), false, false, false, file);
                }

                if (!hideFindings && !string.IsNullOrEmpty(reportText))
                {
                    _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_document_requires_password"), false, false, false, reportText);
                }
            }

            var violations = string.Empty;

            // Permission checks run when no password is needed. They also run for
            // password-protected documents when the compat mode is not Pdfium and the context
            // finds the Pdfium fallback not applicable. Otherwise only the password result above
            // stands.
            if ((_compatMode is not CompatMode.Pdfium && !_context.PdfiumFallbackApplicable(doc, true)) || !needsPassword)
            {
                if (checkModeEnum.HasFlag(CheckMode.no_print))
                {
                    // Printing counts as denied only when neither the normal nor the
                    // high-resolution print permission passes, so either one alone is enough.
                    if (!CheckApplicablePermissions(permissions, svRevision, PdfPermissions.Print) && !CheckApplicablePermissions(permissions, svRevision, PdfPermissions.PrintHighRes))
                    {
                        // Localized texts are appended with no separator added here. For example,
                        // with no_print and encrypted both set on an encrypted document that
                        // forbids printing, violations is the printing text directly followed by
                        // the encryption text.
                        violations += _engine.Localization.Get("i18n_txt_rpt_pdf_document_denies_printing");
                    }
                }

                if (checkModeEnum.HasFlag(CheckMode.no_commenting))
                {
                    if (!CheckApplicablePermissions(permissions, svRevision, PdfPermissions.Comment))
                    {
                        violations += _engine.Localization.Get("i18n_txt_rpt_pdf_document_denies_commenting");
                    }
                }

                if (checkModeEnum.HasFlag(CheckMode.no_copy_content))
                {
                    if (!CheckApplicablePermissions(permissions, svRevision, PdfPermissions.Extract))
                    {
                        violations += _engine.Localization.Get("i18n_txt_rpt_pdf_document_denies_copycontent");
                    }
                }

                if (checkModeEnum.HasFlag(CheckMode.no_assembly))
                {
                    if (!CheckApplicablePermissions(permissions, svRevision, PdfPermissions.Assemble))
                    {
                        violations += _engine.Localization.Get("i18n_txt_rpt_pdf_document_denies_assemble_document");
                    }
                }

                if (checkModeEnum.HasFlag(CheckMode.no_modify_content))
                {
                    if (!CheckApplicablePermissions(permissions, svRevision, PdfPermissions.Modify))
                    {
                        violations += _engine.Localization.Get("i18n_txt_rpt_pdf_document_denies_modifycontent");
                    }
                }

                if (checkModeEnum.HasFlag(CheckMode.no_field_fill_and_sign))
                {
                    if (!CheckApplicablePermissions(permissions, svRevision, PdfPermissions.FillForms))
                    {
                        violations += _engine.Localization.Get("i18n_txt_rpt_pdf_document_denies_fillandsign");
                    }
                }

                if (checkModeEnum.HasFlag(CheckMode.no_accessibility))
                {
                    if (!CheckApplicablePermissions(permissions, svRevision, PdfPermissions.TextAccess))
                    {
                        violations += _engine.Localization.Get("i18n_txt_rpt_pdf_document_denies_accessibility");
                    }
                }

                // These two flags test document properties rather than permission bits: encryption
                // as such, and whether an owner password is set.
                if (checkModeEnum.HasFlag(CheckMode.encrypted) && doc.IsEncrypted())
                {
                    violations += _engine.Localization.Get("i18n_txt_rpt_pdf_document_is_encrypted");
                }

                if (checkModeEnum.HasFlag(CheckMode.owner_password) && hasOwnerPassword)
                {
                    violations += _engine.Localization.Get("i18n_txt_rpt_pdf_document_has_ownerpw");
                }
            }

            if (!string.IsNullOrEmpty(resultVar))
            {
                // With a password marker and, say, a printing violation, the variable receives
                // "[Open Password]" followed directly by the printing text.
                reportResult += violations;
                _engine.SetVariable(resultVar, reportResult);
            }

            // if there is something to report...
            if (!string.IsNullOrEmpty(violations) && !hideFindings && string.IsNullOrEmpty(reportText))
            {
                // The violation text is passed separately from the file name, so the finding
                // carries both.
                _engine.Reporting.AddFindingPdf(action, file, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_protection_found"), false, file, violations);
            }

            // Like the branch above, this fires only when there are violations, and not when the
            // only result was the password marker. Note that reportResult stays empty when no result variable
            // is set, so the marker check then never matches.
            if (!string.IsNullOrEmpty(violations) && !reportResult.Equals("[Open Password]") && !hideFindings && !string.IsNullOrEmpty(reportText))
            {
                _engine.Reporting.AddFindingPdf(action, file, _engine.Localization.AddWrapper("i18n_txt_rpt_pdf_protection_found"), false, reportText);
            }
        }
    }
}
