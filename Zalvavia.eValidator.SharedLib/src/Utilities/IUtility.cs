/*
 * Declares a utility object's contract: client context, user and global configuration, license
 * type, window and runtime settings, and customization collections. It also declares methods to
 * initialise, apply command-line parameters, check and decrypt profiles, save, and build display
 * text. Only signatures are fixed; no call order is stated.
 */
using System.Collections.Generic;
using Zalvavia.eValidator.SharedLib.Models.Configuration;
using Zalvavia.Workflow.Engine.Configuration;
using Zalvavia.Workflow.Engine.Licensing;

namespace Zalvavia.eValidator.SharedLib.Utilities;

public interface IUtility
{
    ClientContext ClientContext { get; }
    IUserConfiguration Configuration { get; }
    /// <summary>
    /// LicenseType has a setter, while ClientContext and Configuration above have only getters.
    /// </summary>
    LicenseType LicenseType { get; set; }
    Dictionary<string, string> CustomParams { get; }

    int MainWindowWidth { get; set; }
    int MainWindowHeight { get; set; }
    bool ProfileExpired { get; set; }
    bool ShowRedGreenHelper { get; set; }
    bool IsAutoStart { get; set; }
    int MaxRecentApps { get; set; }
    IEnumerable<string> Languages { get; set; }
    int ProgressTimerMilliseconds { get; set; }
    string ActivateLicenseUrl { get; set; }
    bool IsAdvancedRuleEditing { get; set; }
    int MaxThreads { get; set; }
    int MaxCache { get; set; }
    bool ShowThreads { get; set; }
    IValidatorConfiguration GlobalConfiguration { get; }
    /// <summary>
    /// The custom collections have setters and mutable types, so callers can both replace and
    /// change them; CustomSeverity maps a string to an int.
    /// </summary>
    Dictionary<string, string> CustomSettings { get; set; }
    List<string> CustomEnable { get; set; }
    List<string> CustomDisable { get; set; }
    Dictionary<string, int> CustomSeverity { get; set; }
    bool IsAutoClose { get; set; }

    void InitSettings(Dictionary<string, string> argumentsDictionary, ClientContext clientContext);
    void InitConfig();
    void ApplyCommandLineParams();
    bool CanLoadBinder(string path);
    bool DecryptProfile(System.Xml.XmlDocument xBinder);
    bool IsBasicVirgin();

    void SaveConfig();
    string GetStatusBarText();
    /// <summary>
    /// isClear defaults to false, so a call that passes only the profile or binder string takes the
    /// non-clear path.
    /// </summary>
    bool UpdateIsolatedStorage(string profileOrBinder, bool isClear = false);
    string GetProfileName(string profile);

    void SetProxy();
    void SetLicensedFeatures();
    string GetDisplayFormat(string path);
}
