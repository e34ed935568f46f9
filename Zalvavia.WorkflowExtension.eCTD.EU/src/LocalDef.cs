namespace Zalvavia.Workflow.Extension.eCTD.EU;

/// <summary>
/// Contains local definitions for the extension.
/// </summary>
public static class LocalDef
{
    /// <summary>
    /// Localization key that the engine resolves to the illegal-files report text.
    /// </summary>
    public const string I18N_TXT_RPT_CUSTOM_ILLEGAL_FILES = "i18n_txt_rpt_custom_illegal_files";
}
