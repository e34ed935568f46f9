using System.Diagnostics;
using System.IO;
using Microsoft.Win32;
using Zalvavia.Workflow.Engine;

namespace Zalvavia.eValidator.SharedLib.Utilities;

/// <summary>
/// Opens web pages and reports in the user's default browser, if the configuration allows that
/// browser (allowed_browsers: executable names; none configured allows every browser).
/// </summary>
public static class UrlUtility
{
    public static void OpenInDefaultBrowser(string url, IEnumerable<string> allowedBrowsers, IDialogManager view, IWorkflowEngineLocalization localization)
    {
        var browser = GetDefaultBrowser();
        if (string.IsNullOrEmpty(browser))
        {
            view.ShowMessage(localization.GetWithDefault(LocalizationKeys.DEFAULT_BROWSER_NOT_FOUND, "No default browser was found."), MessageBoxIcon.Error);
            return;
        }

        var name = Path.GetFileName(browser);
        if (allowedBrowsers.Any() && !allowedBrowsers.Any(b => b.Equals(name, StringComparison.OrdinalIgnoreCase)))
        {
            view.ShowMessage(localization.GetWithDefault(LocalizationKeys.DEFAULT_BROWSER_NOT_ALLOWED, "The default browser is not allowed: ") + name, MessageBoxIcon.Error);
            return;
        }

        Process.Start(new ProcessStartInfo(browser) { ArgumentList = { url }, UseShellExecute = false });
    }

    /// <summary>
    /// The executable of the http handler the user chose (Windows registry), or null.
    /// </summary>
    private static string GetDefaultBrowser()
    {
        var progId = Registry.CurrentUser.OpenSubKey(@"Software\Microsoft\Windows\Shell\Associations\UrlAssociations\http\UserChoice")?.GetValue("ProgId") as string;
        var command = Registry.ClassesRoot.OpenSubKey((progId ?? "http") + @"\shell\open\command")?.GetValue(null) as string;
        if (string.IsNullOrEmpty(command))
        {
            return null;
        }

        // The command reads like "C:\Program Files\Browser\browser.exe" --single-argument %1.
        return command.StartsWith('"') ? command[1..command.IndexOf('"', 1)] : command.Split(' ')[0];
    }
}
