namespace Zalvavia.eValidator.SharedLib;

/// <summary>
/// Keys kept here apart from LocalDef; they follow the same i18n_ naming and resource convention.
/// </summary>
public static class LocalizationKeys
{
    /// <summary>
    /// Prompt if default browser is not allowed. @RES
    /// </summary>
    public const string DEFAULT_BROWSER_NOT_ALLOWED = "i18n_default_browser_not_allowed";

    /// <summary>
    /// Prompt if no default browser was found. @RES
    /// </summary>
    public const string DEFAULT_BROWSER_NOT_FOUND = "i18n_default_browser_not_found";
}
