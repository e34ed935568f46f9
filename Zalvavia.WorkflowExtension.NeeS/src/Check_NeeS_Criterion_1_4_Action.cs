/*
 * Checks whether the module folders of a submission have their table-of-contents PDFs and reports
 * each one that is missing. Execute takes the folder from the "path" parameter, or from the engine
 * variable "r_sequence_path_backslash" when the parameter is null or empty. It then looks for the
 * five files m1/m1-toc.pdf through m5/m5-toc.pdf. LocalDef holds the localization keys that are
 * wrapped into each finding: one shared heading plus a per-module detail line.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.DependencyInjection;

namespace Zalvavia.Workflow.Extension.NeeS;

/// <summary>
/// Checks that each module has a table of contents.
/// </summary>
public class Check_NeeS_Criterion_1_4_Action : IWorkflowExtensionAction
{
    /// <summary>
    /// Supplies the fallback path variable, the reporting sink for findings and the localization
    /// wrapper for their texts.
    /// </summary>
    private readonly IWorkflowEngine _engine;

    /// <summary>
    /// Only "path" is declared, which is the literal that Execute resolves.
    /// </summary>
    public IEnumerable<string> Parameters { get; } = new HashSet<string> { ParameterNames.Path };

    public Check_NeeS_Criterion_1_4_Action(IWorkflowEngine engine)
    {
        _engine = engine;
    }

    /// <inheritdoc/>
    public string Id => ActionIds.CheckNeeSCriterion14.ToString();

    /// <inheritdoc/>
    public string Category => MetaDataConstants.CategoryNeeS;

    /// <inheritdoc/>
    public string Subject => MetaDataConstants.SubjectTablesOfContents;

    public string Name => "Module TOC existence (crit. #1.4)";

    public string LicenseKey => MetaDataConstants.CategoryNeeS;

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        // A non-empty parameter always wins over the engine variable, and nothing checks that the
        // resulting folder exists.
        var pathParameterValue = parameters.GetParameterResolved("path");
        if (string.IsNullOrEmpty(pathParameterValue))
            pathParameterValue = _engine.GetVariable<string>("r_sequence_path_backslash");

        // For a path "C:\seq" this tests "C:\seq\m1\m1-toc.pdf". A missing folder simply gives
        // false.
        var m1TocExists = File.Exists(Path.Combine(pathParameterValue, "m1", "m1-toc.pdf"));
        var m2TocExists = File.Exists(Path.Combine(pathParameterValue, "m2", "m2-toc.pdf"));
        var m3TocExists = File.Exists(Path.Combine(pathParameterValue, "m3", "m3-toc.pdf"));
        var m4TocExists = File.Exists(Path.Combine(pathParameterValue, "m4", "m4-toc.pdf"));
        var m5TocExists = File.Exists(Path.Combine(pathParameterValue, "m5", "m5-toc.pdf"));
        // If none of the five TOCs exists, nothing is reported, so a folder with no TOCs at all
        // passes. For example, with only m2-toc.pdf present and folders m1 and m3 on disk, the
        // checks below add two findings, for m1 and m3.
        if (!(m1TocExists || m2TocExists || m3TocExists || m4TocExists || m5TocExists)) return;

        // A finding is added only when the module folder itself exists, so an absent module does
        // not count as a missing TOC. Each module that fails adds its own finding.
        if (!m1TocExists && Directory.Exists(Path.Combine(pathParameterValue, "m1")))
            _engine.Reporting.AddFinding(action, null, modParams: null,
                (_engine.Localization.AddWrapper(LocalDef.I18N_TXT_RPT_MISSING_TOCS)),
                false, false, false,
                new[]
                {
                    _engine.Localization.AddWrapper(LocalDef.I18N_TXT_RPT_MISSING_M1_TOC),
                });

        if (!m2TocExists && Directory.Exists(Path.Combine(pathParameterValue, "m2")))
            _engine.Reporting.AddFinding(action, null, modParams: null,
                (_engine.Localization.AddWrapper(LocalDef.I18N_TXT_RPT_MISSING_TOCS)),
                false, false, false,
                new[] { _engine.Localization.AddWrapper(LocalDef.I18N_TXT_RPT_MISSING_M2_TOC) });

        if (!m3TocExists && Directory.Exists(Path.Combine(pathParameterValue, "m3")))
            _engine.Reporting.AddFinding(action, null, modParams: null,
                (_engine.Localization.AddWrapper(LocalDef.I18N_TXT_RPT_MISSING_TOCS)),
                false, false, false,
                new[] { _engine.Localization.AddWrapper(LocalDef.I18N_TXT_RPT_MISSING_M3_TOC) });

        if (!m4TocExists && Directory.Exists(Path.Combine(pathParameterValue, "m4")))
            _engine.Reporting.AddFinding(action, null, modParams: null,
                (_engine.Localization.AddWrapper(LocalDef.I18N_TXT_RPT_MISSING_TOCS)),
                false, false, false,
                new[] { _engine.Localization.AddWrapper(LocalDef.I18N_TXT_RPT_MISSING_M4_TOC) });

        if (!m5TocExists && Directory.Exists(Path.Combine(pathParameterValue, "m5")))
            _engine.Reporting.AddFinding(action, null, modParams: null,
                (_engine.Localization.AddWrapper(LocalDef.I18N_TXT_RPT_MISSING_TOCS)),
                false, false, false,
                new[] { _engine.Localization.AddWrapper(LocalDef.I18N_TXT_RPT_MISSING_M5_TOC) });
    }
}

/// <summary>
/// Keys passed to Localization.AddWrapper. MISSING_TOCS is the heading shared by every finding, and
/// the M1 to M5 keys give the module-specific detail.
/// </summary>
public static class LocalDef
{
    public const string I18N_TXT_RPT_MISSING_TOCS = "i18n_txt_rpt_missing_tocs";
    public const string I18N_TXT_RPT_MISSING_M1_TOC = "i18n_txt_rpt_missing_m1_toc";
    public const string I18N_TXT_RPT_MISSING_M2_TOC = "i18n_txt_rpt_missing_m2_toc";
    public const string I18N_TXT_RPT_MISSING_M3_TOC = "i18n_txt_rpt_missing_m3_toc";
    public const string I18N_TXT_RPT_MISSING_M4_TOC = "i18n_txt_rpt_missing_m4_toc";
    public const string I18N_TXT_RPT_MISSING_M5_TOC = "i18n_txt_rpt_missing_m5_toc";
}
