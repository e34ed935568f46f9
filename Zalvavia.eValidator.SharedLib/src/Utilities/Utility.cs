/*
 * Holds the client's runtime settings and resolves them in layers: hard defaults, then engine
 * configuration values, then command-line arguments, then license restrictions. InitSettings must
 * run first because it creates the custom collections, the fonts and the global configuration.
 * InitConfig then reads engine configuration keys and fills the proxy settings.
 * ApplyCommandLineParams lets arguments override those values, and SetLicensedFeatures turns off
 * report and detection options the license does not cover. The remaining methods read encrypted
 * profile files, build display strings, and use isolated storage marker files to limit binder
 * switching under unactivated or basic licenses.
 */
using IsolatedStorageHandler;

using static Zalvavia.Cryptography.HashAlgorithms;
using Zalvavia.eValidator.SharedLib.Models.Configuration;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine;
using Zalvavia.Workflow.Engine.Configuration;
using Zalvavia.Workflow.Engine.Licensing;
using Zalvavia.Workflow.Engine.Utils;

using Microsoft.Extensions.Logging;

using ProxyAssembly;

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Drawing;
using System.IO;
using System.IO.IsolatedStorage;
using System.IO.Pipes;
using System.Linq;
using System.Net.Sockets;
using System.Reflection;
using System.Security;
using System.Text;
using System.Security.Principal;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace Zalvavia.eValidator.SharedLib.Utilities
{
    /// <summary>
    /// Settings holder for both client contexts; most public properties start unset and are only
    /// meaningful after InitSettings and InitConfig have run.
    /// </summary>
    public class Utility : IUtility
    {
        /// <summary>
        /// Supplies configuration values, localization and license checks; every lookup in this
        /// class goes through it.
        /// </summary>
        private readonly IEngineContainer _engine;

        /// <summary>
        /// Receives errors from font creation and profile decryption, and informational messages
        /// from isolated storage.
        /// </summary>
        private readonly ILogger<Utility> _logger;

        public bool IsAdvancedRuleEditing { get; set; }

        public bool IsAutoStart { get; set; }

        public bool IsPromptProtectedChanges { get; set; }

        public bool IsPromptUserDisabled { get; set; }

        public bool IsAutoClose { get; set; }

        public bool IsExitWithoutSaving { get; set; }

        public string ConfigPath { get; set; }

        public int MaxThreads { get; set; }

        public int MaxCache { get; set; }

        public bool ShowThreads { get; set; }

        public bool ShowRedGreenHelper { get; set; }

        public string ProfileForAutoDetection { get; set; }

        public int MainWindowWidth { get; set; }

        public int MainWindowHeight { get; set; }

        public int MaxRecentApps { get; set; }

        public bool ProfileExpired { get; set; }

        public int ProgressTimerMilliseconds { get; set; }

        public string ActivateLicenseUrl { get; set; }

        /// <summary>
        /// Keys starting with "p_" or "r_", merged from configuration and then from the command
        /// line, where a later command-line value replaces an earlier one.
        /// </summary>
        public Dictionary<string, string> CustomSettings { get; set; }

        /// <summary>
        /// Values of "set_param_" keys, stored under the key with that prefix removed, so
        /// "set_param_depth" is stored as "depth".
        /// </summary>
        public Dictionary<string, string> CustomParams { get; set; }

        public List<string> CustomEnable { get; set; }

        public List<string> CustomDisable { get; set; }

        /// <summary>
        /// Severity overrides from "set_severity_" arguments; only values that parse as an int are
        /// kept.
        /// </summary>
        public Dictionary<string, int> CustomSeverity { get; set; }

        public LicenseType LicenseType { get; set; }

        /// <summary>
        /// Starts as an empty array so it can be enumerated before InitConfig asks the engine for
        /// the available languages.
        /// </summary>
        public IEnumerable<string> Languages { get; set; } = Array.Empty<string>();

        public IUserConfiguration Configuration { get; }

        public Dictionary<string, string> CommandLineArgs { get; set; }

        public bool IsAbortStart { get; set; }

        public IValidatorConfiguration GlobalConfiguration { get; private set; }

        public ClientContext ClientContext { get; private set; }
        /// <summary>
        /// Fonts keyed by size step. Key 0 exists in every context; keys 1 to 9 are created only
        /// for batch processing.
        /// </summary>
        internal Dictionary<int, Font> Fonts = new Dictionary<int, Font>();

        public Utility(IEngineContainer engine, ILogger<Utility> logger, IUserConfiguration userConfiguration)
        {
            _engine = engine;
            _logger = logger;
            Configuration = userConfiguration;
        }

        /// <summary>
        /// Resets all custom collections and sets MaxThreads and MaxCache to -1, so a value left at
        /// -1 means no override was found. ClientContext is assigned before CreateFonts because
        /// CreateFonts reads it to decide how many fonts to build.
        /// </summary>
        public void InitSettings(Dictionary<string, string> args, ClientContext clientContext)
        {
            CustomSettings = new Dictionary<string, string>();
            CustomParams = new Dictionary<string, string>();
            CustomDisable = [];
            CustomEnable = [];
            CustomSeverity = [];
            Languages = [];

            MaxThreads = -1;
            MaxCache = -1;

            CommandLineArgs = args;

            // Opens system.config from the engine's configuration folder at machine level, with no
            // per-user overlay.
            GlobalConfiguration = new ValidatorConfiguration(Path.Combine(_engine.Configuration.ConfigPath, "system.config"), ConfigurationUserLevel.None);

            ClientContext = clientContext;

            CreateFonts();
            ConfigPath = _engine.Configuration.ConfigPath;
        }

        /// <summary>
        /// Requires InitSettings to have run first, because CustomSettings and CustomParams are
        /// filled here and would otherwise be null. Each Get call passes the fallback used when the
        /// key is absent, for example 10 recent apps and a 500 ms progress timer.
        /// </summary>
        public void InitConfig()
        {
            try
            {
                // Any failure leaves Languages as the empty collection set by InitSettings instead
                // of stopping startup.
                Languages = _engine.Localization.GetAvailableLanguages();
            }
            catch
            {
                // no language support
            }

            IsAdvancedRuleEditing = _engine.Configuration.Get("advanced_rule_editing", false);
            IsPromptProtectedChanges = _engine.Configuration.Get("prompt_protected_profile_changes", false);
            MaxThreads = _engine.Configuration.Get("max_threads", -1);
            MaxCache = _engine.Configuration.Get("max_cache_count", -1);
            ShowThreads = _engine.Configuration.Get("show_threads", false);
            ShowRedGreenHelper = _engine.Configuration.Get("show_red_green_blindness_helper", false);
            IsAutoClose = _engine.Configuration.Get("auto_close", false);
            IsPromptUserDisabled = _engine.Configuration.Get("no_prompt", false);
            ProfileForAutoDetection = _engine.Configuration.Get<string>("profile_for_auto_detection", "");
            MaxRecentApps = _engine.Configuration.Get("max_recent_apps", 10);
            ProgressTimerMilliseconds = _engine.Configuration.Get("evalidator_client_progress_timer", 500);
            // Copies the proxy values from the user configuration into the shared proxy holder
            // during configuration loading.
            SetProxy();

            if (string.IsNullOrEmpty(Configuration.InitialSequenceNumber))
            {
                // A missing sequence number falls back to "0000", so later code never sees an
                // empty value here.
                Configuration.InitialSequenceNumber = "0000";
            }

            // Configuration values never overwrite an entry that is already present. This lets
            // ApplyCommandLineParams replace these entries later.
            foreach (var (key, value) in _engine.Configuration.Settings)
            {
                if (key.StartsWith("p_") || key.StartsWith("r_"))
                {
                    if (!CustomSettings.ContainsKey(key))
                    {
                        CustomSettings.Add(key, value);
                    }
                }

                if (key.StartsWith("set_param_"))
                {
                    if (!CustomParams.ContainsKey(key))
                    {
                        CustomParams.Add(key[("set_param_").Length..], value);
                    }
                }
            }

            // The built-in activation address is used only when the configuration has no
            // "activate_license_url" entry.
            ActivateLicenseUrl = _engine.Configuration.Get("activate_license_url", "https://www.vendor.example/store/activate.cfm?mode=Activation&Product=20&Token=14");

            // Window sizes and the parallelism limit come from context-specific keys. Batch
            // processing defaults to 1024 by 768 with one parallel validation. Any other context
            // value throws.
            switch (ClientContext)
            {
                case ClientContext.Workstation:
                    MainWindowWidth = _engine.Configuration.Get("main_window_width", 997);
                    MainWindowHeight = _engine.Configuration.Get("main_window_height", 760);
                    break;
                case ClientContext.BatchProcessing:
                    Configuration.MaxParallel = _engine.Configuration.Get("max_parallel_validations_in_batch_processing", 1);
                    MainWindowWidth = _engine.Configuration.Get("main_window_width_BatchProcessing", 1024);
                    MainWindowHeight = _engine.Configuration.Get("main_window_height_BatchProcessing", 768);
                    break;
                default:
                    throw new ArgumentOutOfRangeException();
            }

            // Makes the user's configured culture the localization default. A "culture" argument
            // in ApplyCommandLineParams can still replace it.
            _engine.Localization.DefaultLanguage = Configuration.Culture;
        }

        /// <summary>
        /// gets the profile name either localized or from the profile's name attribute or else the filename
        /// </summary>
        /// <param name="path">path to profile</param>
        /// <returns></returns>
        public string GetProfileName(string path)
        {
            // Any load or parse failure reaches the outer catch, so a file that is not readable
            // XML shows up under its own path instead of raising an error.
            try
            {
                XmlDocument xDoc = new XmlDocument();
                xDoc.Load(path);

                // An encrypted profile has EncryptedData as its root. Decryption failures are only
                // logged, and the name is then read from whatever root the document has.
                if (xDoc.DocumentElement.Name.Equals("EncryptedData"))
                {
                    try
                    {
                        DecryptProfile(xDoc);
                    }
                    catch (Exception e)
                    {
                        _logger.LogError(e, e.Message);
                    }
                }

                var name = "";

                // A root without a "name" attribute leaves name empty, so the fallback passed to
                // the localization lookup is an empty string.
                if (xDoc.DocumentElement.Attributes["name"] != null)
                {
                    name = xDoc.DocumentElement.Attributes["name"].Value;
                }

                // Passes the file name, not the full path, as the localization key, with the
                // attribute value as the default.
                return _engine.Localization.GetWithDefault(Path.GetFileName(path), name);
            }
            catch
            {
                return path;
            }
        }


        public void SaveConfig()
        {
            Configuration.Save();

        }

        /// <summary>
        /// Intended to run after InitConfig, because it overwrites values InitConfig loaded and
        /// updates the collections InitSettings created. Both "application" and "index" write
        /// ApplicationPath, and "index" is checked second, so it wins when both are given.
        /// </summary>
        public void ApplyCommandLineParams()
        {
            //setting the variables for console;
            switch (ClientContext)
            {
                case ClientContext.Workstation:
                    if (CommandLineArgs.TryGetValue("application", out string appArg))
                    {
                        Configuration.ApplicationPath = appArg;
                    }
                    if (CommandLineArgs.TryGetValue("index", out appArg))
                    {
                        Configuration.ApplicationPath = appArg;
                    }
                    if (CommandLineArgs.TryGetValue("initial_sequence_number", out string initialSequenceNumber))
                    {
                        Configuration.InitialSequenceNumber = initialSequenceNumber;
                    }
                    // Choosing a profile explicitly clears the binder, so the single profile is
                    // used instead of a binder.
                    if (CommandLineArgs.TryGetValue("profile", out string profileArg))
                    {
                        Configuration.Profile = profileArg;
                        Configuration.ProfileBinder = string.Empty;
                    }
                    if (CommandLineArgs.ContainsKey("auto_start"))
                    {
                        IsAutoStart = true;
                    }
                    if (CommandLineArgs.ContainsKey("autostart"))
                    {
                        IsAutoStart = true;
                    }
                    if (CommandLineArgs.ContainsKey("prompt_protected_profile_changes"))
                    {
                        IsPromptProtectedChanges = true;
                    }
                    if (CommandLineArgs.ContainsKey("no_prompt"))
                    {
                        IsPromptUserDisabled = true;
                    }
                    if (CommandLineArgs.ContainsKey("auto_close"))
                    {
                        IsAutoClose = true;
                    }
                    if (CommandLineArgs.ContainsKey("autoclose"))
                    {
                        IsAutoClose = true;
                    }
                    if (CommandLineArgs.ContainsKey("no_save"))
                    {
                        IsExitWithoutSaving = true;
                    }
                    if (CommandLineArgs.ContainsKey("show_red_green_blindness_helper"))
                    {
                        ShowRedGreenHelper = true;
                    }
                    // The extension method is given a setter lambda and decides from the argument
                    // whether and how to call it. The same pattern is used for all the boolean
                    // options below.
                    CommandLineArgs.SetValueIfFlagIsInDictionary("prompt_before_starting_triggered_profile", (value) => Configuration.PromptBeforeStartingTriggeredProfile = value);
                    if (CommandLineArgs.ContainsKey("profile_for_auto_detection"))
                    {
                        ProfileForAutoDetection = CommandLineArgs["profile_for_auto_detection"];
                    }
                    CommandLineArgs.SetValueIfFlagIsInDictionary("use_auto_detection", (value) => Configuration.UseAutoDetection = value);
                    break;
                case ClientContext.BatchProcessing:
                    try
                    {
                        // A non-numeric value makes Convert.ToInt32 throw, which is swallowed, so
                        // MaxParallel keeps its value from InitConfig.
                        if (CommandLineArgs.ContainsKey("max_parallel_validations_in_batch_processing"))
                            Configuration.MaxParallel = Convert.ToInt32(CommandLineArgs["max_parallel_validations_in_batch_processing"]);
                    }
                    catch
                    {
                        // ignored
                    }

                    break;
                default:
                    break;
            }

            // Arguments from here on apply in both contexts and also in any other context value,
            // which the switch above ignores.
            if (CommandLineArgs.TryGetValue("report", out string reportArg))
            {
                Configuration.ReportFolder = reportArg;
            }

            if (CommandLineArgs.TryGetValue("culture", out string culture))
            {
                _engine.Localization.DefaultLanguage = culture;
            }

            if (CommandLineArgs.TryGetValue("serial_number", out string serialArg))
            {
                Configuration.SerialNumber = serialArg;
            }

            // These calls run in order. Because report_no_date_time_folder and nodatetimefolder
            // set CreateDateTimeFolder to the inverse and run later, they win over
            // report_create_date_time_folder when both are given.
            CommandLineArgs.SetValueIfFlagIsInDictionary("report_keep_xml", (value) => Configuration.KeepXmlReports = value);

            CommandLineArgs.SetValueIfFlagIsInDictionary("generate_pdf_report", (value) => Configuration.GeneratePdfReport = value);

            CommandLineArgs.SetValueIfFlagIsInDictionary("offline_validation", (value) => Configuration.OfflineValidation = value);

            CommandLineArgs.SetValueIfFlagIsInDictionary("report_compress", (value) => Configuration.CompressReportsToZip = value);

            CommandLineArgs.SetValueIfFlagIsInDictionary("config_key_report_copyziptoapp", (value) => Configuration.CopyZipToAppFolder = value);

            CommandLineArgs.SetValueIfFlagIsInDictionary("report_create_date_time_folder", (value) => Configuration.CreateDateTimeFolder = value);

            if (CommandLineArgs.TryGetValue("alt_root_folder", out string altAppFolderArg))
            {
                Configuration.AltRootFolder = altAppFolderArg;
            }

            // "alternativeroot" is read after "alt_root_folder", so it wins when both are present.
            if (CommandLineArgs.TryGetValue("alternativeroot", out altAppFolderArg))
            {
                Configuration.AltRootFolder = altAppFolderArg;
            }

            try
            {
                // The same swallow-on-failure rule applies to the numeric arguments below. For
                // example, "max_threads=abc" leaves MaxThreads at the configured value, or at -1
                // if the configuration had none.
                if (CommandLineArgs.ContainsKey("max_threads"))
                    MaxThreads = Convert.ToInt32(CommandLineArgs["max_threads"]);
            }
            catch
            {
                // ignored
            }

            try
            {
                if (CommandLineArgs.ContainsKey("max_cache_count"))
                    MaxCache = Convert.ToInt32(CommandLineArgs["max_cache_count"]);
            }
            catch
            {
                // ignored
            }

            if (CommandLineArgs.ContainsKey("show_threads"))
                ShowThreads = true;

            // Both keys store the negated flag, so an argument that turns the option on means no
            // date-time folder will be created.
            CommandLineArgs.SetValueIfFlagIsInDictionary("report_no_date_time_folder", (value) => Configuration.CreateDateTimeFolder = !value);

            CommandLineArgs.SetValueIfFlagIsInDictionary("nodatetimefolder", (value) => Configuration.CreateDateTimeFolder = !value);

            CommandLineArgs.SetValueIfFlagIsInDictionary("prefer_extended_profiles", (value) => Configuration.PreferExtendedProfiles = value);

            CommandLineArgs.SetValueIfFlagIsInDictionary("use_baseline_optimization", (value) => Configuration.UseBaselineOptimization = value);

            CommandLineArgs.SetValueIfFlagIsInDictionary("r_use_new_reporting", (value) => Configuration.UseNewReporting = value);


            try
            {
                if (CommandLineArgs.ContainsKey("main_window_width"))
                    MainWindowWidth = Convert.ToInt32(CommandLineArgs["main_window_width"]);
            }
            catch
            {
                // ignored
            }

            try
            {
                if (CommandLineArgs.ContainsKey("main_window_height"))
                    MainWindowHeight = Convert.ToInt32(CommandLineArgs["main_window_height"]);
            }
            catch
            {
                // ignored
            }

            // auto start set. Clear Binder path
            if (IsAutoStart)
            {
                // The binder is cleared only when the profile path points to an existing file. An
                // auto-start whose profile is missing keeps its binder.
                if (!string.IsNullOrEmpty(Configuration.Profile) && File.Exists(Configuration.Profile))
                {
                    Configuration.ProfileBinder = string.Empty;
                }
            }

            // Setting up the custom settings out of the trigger file
            foreach (var (key, value) in CommandLineArgs)
            {
                // Unlike the configuration pass in InitConfig, values from the command line
                // overwrite existing entries.
                if (key.StartsWith("p_") || key.StartsWith("r_"))
                {
                    if (CustomSettings.ContainsKey(key))
                    {
                        CustomSettings[key] = value;
                    }
                    else
                    {
                        CustomSettings.Add(key, value);
                    }
                }
                if (key.StartsWith("set_param_"))
                {
                    if (CustomParams.ContainsKey(key[("set_param_").Length..]))
                    {
                        CustomParams[key[("set_param_").Length..]] = value;
                    }
                    else
                    {
                        CustomParams.Add(key[("set_param_").Length..], value);
                    }
                }
                // Prefix matching lets several arguments contribute values, for example
                // "enable_item1" and "enable_item2" both add to CustomEnable.
                if (key.StartsWith("enable_item"))
                {
                    CustomEnable.Add(value);
                }
                if (key.StartsWith("disable_item"))
                {
                    CustomDisable.Add(value);
                }
                if (key.StartsWith("set_severity_"))
                {
                    // Non-numeric severities are dropped silently. For example,
                    // "set_severity_R12=3" stores R12 with severity 3, and "set_severity_R12=high"
                    // stores nothing.
                    if (int.TryParse(value, out int severity))
                    {
                        CustomSeverity.Add(key[("set_severity_").Length..], severity);
                    }
                }
            }
        }


        /// <summary>
        /// Uses the "workstation_font_family" configuration value when it names a family that can
        /// be created. Otherwise, or when that lookup throws, it keeps the default control font's
        /// family and logs the error.
        /// </summary>
        private void CreateFonts()
        {
            var family = Control.DefaultFont.FontFamily;

            var familyString = _engine.Configuration.Get("workstation_font_family", string.Empty);

            if (!string.IsNullOrEmpty(familyString))
            {
                try
                {
                    family = new FontFamily(familyString);
                }
                catch (Exception e)
                {
                    family = Control.DefaultFont.FontFamily;
                    _logger.LogError(e, e.Message);
                }
            }

            // small font is used in most cases a default font
            Fonts.Add(0, new Font(family, Control.DefaultFont.Size + 3f, GraphicsUnit.Pixel));

            // Workstation stops here with only font 0. Batch processing gets nine more, each one
            // unit larger. For example, a default size of 8 gives sizes 11 through 20.
            if (ClientContext != ClientContext.BatchProcessing) return;

            Fonts.Add(1, new Font(family, Control.DefaultFont.Size + 4f, GraphicsUnit.Pixel));
            Fonts.Add(2, new Font(family, Control.DefaultFont.Size + 5f, GraphicsUnit.Pixel));
            Fonts.Add(3, new Font(family, Control.DefaultFont.Size + 6f, GraphicsUnit.Pixel));
            Fonts.Add(4, new Font(family, Control.DefaultFont.Size + 7f, GraphicsUnit.Pixel));
            Fonts.Add(5, new Font(family, Control.DefaultFont.Size + 8f, GraphicsUnit.Pixel));
            Fonts.Add(6, new Font(family, Control.DefaultFont.Size + 9f, GraphicsUnit.Pixel));
            Fonts.Add(7, new Font(family, Control.DefaultFont.Size + 10f, GraphicsUnit.Pixel));
            Fonts.Add(8, new Font(family, Control.DefaultFont.Size + 11f, GraphicsUnit.Pixel));
            Fonts.Add(9, new Font(family, Control.DefaultFont.Size + 12f, GraphicsUnit.Pixel));
        }

        /// <summary>
        /// Joins the pieces with " - ". For example, it produces version, localized license type,
        /// the expiration text, and then the license info. The expiration part is skipped when the
        /// license date equals DateTime.MaxValue, which stands for no expiry.
        /// </summary>
        public string GetStatusBarText()
        {
            var text = _engine.Configuration.SystemVersion;
            // The license type value is appended to "i18n_lictype_" to form the localization key.
            text += " - " + _engine.Localization.Get("i18n_lictype_" + _engine.License.LicenseType);

            if (!_engine.License.ExpirationDate.Equals(DateTime.MaxValue))
            {
                text += " - " + _engine.Localization.Get("i18n_license_expiration") + _engine.License.ExpirationDate;
            }

            text += " - " + _engine.License.LicenseInfoText;

            return text;
        }

        /// <summary>
        /// An activated license with the profile switching feature always allows loading. Otherwise
        /// the decision rests on the marker files that UpdateIsolatedStorage writes into isolated
        /// storage.
        /// </summary>
        public bool CanLoadBinder(string path)
        {
            if (_engine.License.IsActivated && _engine.License.GetLicenseValue("lickey_feature_profile_switching").ToBool())
            {
                return true;
            }
            // Chooses machine or user isolated storage from configuration; this must match the
            // choice in UpdateIsolatedStorage so that both look in the same store.
            var isoStore = IsolatedStorageHandler.Form1.Get(_engine.Configuration.Get("use_machine_isolated_storage", false));

            // An empty store means no marker was ever written, so switching is allowed. If markers
            // exist but none is named after the MD5 hash of this path's UTF-8 bytes, the path is
            // treated as a different binder and loading is denied.
            if (isoStore.GetFileNames("*.*").Length == 0)
            {
                // no settings. can not find out if in binder mode => allow switching
                return true;
            }
            else if (isoStore.GetFileNames(MD5.ComputeHashString(Encoding.UTF8.GetBytes(path))).Length == 0)
            {
                // not defined by current path => binder switching => deny
                return false;
            }

            return true;
        }

        /// <summary>
        /// True when no marker files exist yet, or when the store cannot be opened or listed.
        /// Activated sessions with profile switching always return false.
        /// </summary>
        public bool IsBasicVirgin()
        {
            if (_engine.License.IsActivated && _engine.License.GetLicenseValue("lickey_feature_profile_switching").ToBool())
            {
                // no virgin for full featured activated sessions
                return false;
            }
            try
            {
                var isoStore = IsolatedStorageHandler.Form1.Get(_engine.Configuration.Get("use_machine_isolated_storage", false));
                return isoStore.GetFileNames("*.*").Length == 0;
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Writes or reset isolated storage to determine binder restriction for basic license
        /// </summary>
        /// <param name="profileOrBinder"></param>
        /// <param name="isClear"></param>
        /// <returns></returns>
        public bool UpdateIsolatedStorage(string profileOrBinder, bool isClear = false)
        {
            //clear the storage in case of activating a key.
            if (isClear)
            {
                // Removal failures in either scope are ignored, so clearing always reports success
                // even if one scope could not be removed.
                try
                {
                    IsolatedStorageFile.Remove(IsolatedStorageScope.User);
                }
                catch
                {
                }
                try
                {
                    IsolatedStorageFile.Remove(IsolatedStorageScope.Machine);
                }
                catch
                {
                }

                //after clearing everything else is obsolete.
                return true;
            }

            // Fully featured activated sessions never record markers, which matches CanLoadBinder
            // always allowing them.
            if (_engine.License.IsActivated && _engine.License.GetLicenseValue("lickey_feature_profile_switching").ToBool())
            {
                // no virgin for full featured activated sessions
                return true;
            }
            // Basic level sessions will pass

            var useMachine = _engine.Configuration.Get("use_machine_isolated_storage", false);
            var isoStore = IsolatedStorageHandler.Form1.Get(useMachine);

            try
            {
                // FileMode.Create makes an empty file whose name is the MD5 hash string of the
                // path, so writing the same path twice leaves one marker. Only its presence
                // matters to CanLoadBinder.
                using (var isoStream = new IsolatedStorageFileStream(MD5.ComputeHashString(Encoding.UTF8.GetBytes(profileOrBinder)), FileMode.Create, isoStore))
                { }
            }
            catch (Exception e)
            {
                // Storage failures are logged at information level, and the method still returns
                // true.
                _logger.LogInformation("Isolated Storage: {0}", e.Message);
            }
            return true;
        }

        /// <summary>
        /// decrypt an encrypted profile AES or RSA
        /// </summary>
        /// <param name="xDoc">the profiles XmlDocument node</param>
        /// <returns></returns>
        public bool DecryptProfile(XmlDocument xDoc)
        {
            // Returns false without touching the document when it is not encrypted. Otherwise it
            // decrypts the document in place and returns true.
            if (!EncryptDecryptKeyBased.IsEncrypted(xDoc))
                return false;

            // if we can not exit without recognizing this is an encrpyted item
            try
            {
                SecureString? secureAlg;
                try
                {
                    // If reading the algorithm throws, AES is used. If it returns null, the
                    // license holds no key, and the exception below is raised.
                    secureAlg = _engine.License.GetLicenseValueSecured("lickey_secured_alg");
                }
                catch
                {
                    // fallback to aes
                    secureAlg = EncryptDecryptKeyBased.StringToSecureString("aes");
                }
                if (secureAlg == null)
                {
                    throw new Exception(_engine.Localization.Get("i18n_encrypted_profile_not_licensed_no_key"));
                }

                var alg = EncryptDecryptKeyBased.SecureStringToString(secureAlg);

                // use the provided custom container key which overrites the default container implmentation
                // (only if it is a valid key, else assume the default implementation)
                EncryptDecryptKeyBased.KeyContainerXml = _engine.License.GetLicenseValueSecured("lickey_secured_key_container");

                // Matching ignores case, so "AES" and "Rsa" are accepted. Any other value throws.
                if (alg.Equals("aes", StringComparison.InvariantCultureIgnoreCase))
                {
                    EncryptDecryptKeyBased.Decrypt_AES(xDoc, _logger);
                }
                else if (alg.Equals("rsa", StringComparison.InvariantCultureIgnoreCase))
                {
                    EncryptDecryptKeyBased.Decrypt_RSA(xDoc, null, _logger);
                }
                else
                {
                    throw new Exception(_engine.Localization.Get("i18n_encrypted_profile_not_licensed_no_key"));
                }
            }
            catch (Exception e)
            {
                // Every failure inside the try is wrapped in the wrong-key message, including the
                // no-key exceptions thrown above. Callers therefore only ever see the wrong-key
                // text, with the original kept as the inner exception.
                throw new Exception(_engine.Localization.Get("i18n_encrypted_profile_not_licensed_wrong_key"), e);
            }

            return true;
        }
        /// <summary>
        /// will overtake the configuration settings to setup the http proxy
        /// </summary>
        public void SetProxy()
        {
            // MyProxy is static, so these values apply to the whole process and not only to this
            // instance.
            MyProxy.IsProxyBypass = Configuration.ProxyBypass;
            MyProxy.ProxyCertStore = Configuration.ProxyPasswordCertStore;
            MyProxy.ProxyDomain = Configuration.ProxyDomain;
            MyProxy.ProxyPassword = Configuration.ProxyPassword;
            MyProxy.ProxyUrl = Configuration.ProxyUrl;
            MyProxy.ProxyUser = Configuration.ProxyUser;

            // Copies the plain password into a SecureString character by character. A null or
            // empty password produces an empty SecureString, not null.
            var securePassword = new SecureString();
            if (!string.IsNullOrEmpty(MyProxy.ProxyPassword) )
            {
                foreach (var c in MyProxy.ProxyPassword)
                {
                    securePassword.AppendChar(c);
                }
            }
            MyProxy.PW = securePassword;

            // Marks the explicit values set here as the ones in force instead of the proxy
            // holder's own configuration source.
            MyProxy.UseConfig = false;
        }


        /// <summary>
        /// Every "format_" occurrence is removed, not only a leading one.
        /// </summary>
        public string GetDisplayFormat(string path)
        {
            //extract format
            var format = path.Replace("format_", "");

            // The order matters: "vnees" contains "nees" and must be matched first, and "valmemex" must
            // be tested before "ectd". For example, "format_ectd|us" becomes "ECTD US" and then
            // "eCTD -  US".
            if (format.Contains("vnees"))
            {
                // For example, "format_vnees|ch" becomes "VNEES CH" and then "VNeeS CH".
                format = format.Replace("|", " ");
                format = format.ToUpper();
                format = format.Replace("VNEES", "VNeeS");
                return format;
            }

            if (format.Contains("nees"))
            {
                // For example, "format_nees|eu" becomes "NEES EU" and then "NeeS -  EU", with two
                // spaces, because the inserted separator ends in a space and the "|" was already
                // replaced by one.
                format = format.Replace("|", " ");
                format = format.ToUpper();
                format = format.Replace("NEES", "NeeS - ");
                return format;
            }

            if (format.Contains("valmemex"))
            {
                format = format.Replace("|", " ");
                format = format.ToUpper();
                // For example, "ectd|valmemex" becomes "ECTD VALMEMEX", then "eCTD4 -  VALMEMEX",
                // then "eCTD4 -  Regional".
                format = format.Replace("ECTD", "eCTD4 - ");
                format = format.Replace("VALMEMEX", "Regional");
                // The CBER token is dropped, so "valmemex|cber" ends as "Regional " with a trailing
                // space.
                format = format.Replace("CBER", "");
                return format;
            }

            if (format.Contains("ectd"))
            {
                format = format.Replace("|", " ");
                format = format.ToUpper();
                format = format.Replace("ECTD", "eCTD - ");
                format = format.Replace("CBER", "");
                return format;
            }

            // Any other format is only upper-cased and keeps its "|" separators.
            return format.ToUpper();
        }


        /// <summary>
        /// Intended to run after the other settings steps, because it can only turn options off,
        /// except date-time folders, which it forces on. A true value survives only when the
        /// license is activated and, where a feature key is named, that feature is granted.
        /// </summary>
        public void SetLicensedFeatures()
        {
            //reports
            Configuration.KeepXmlReports = Configuration.KeepXmlReports
                && _engine.License.IsActivated
                && _engine.License.GetLicenseValue("lickey_feature_xml_reports").ToBool();

            Configuration.GeneratePdfReport = Configuration.GeneratePdfReport
                && _engine.License.IsActivated;

            // Unactivated sessions always get a date-time folder, whatever the configuration or
            // command line asked for.
            Configuration.CreateDateTimeFolder = Configuration.CreateDateTimeFolder
                || _engine.License.IsActivated == false;

            Configuration.UseBaselineOptimization = Configuration.UseBaselineOptimization
                && _engine.License.IsActivated
                && _engine.License.GetLicenseValue("lickey_feature_baseline_optimization").ToBool();

            Configuration.UseAutoDetection = Configuration.UseAutoDetection
                && _engine.License.IsActivated
                && _engine.License.GetLicenseValue("lickey_feature_auto_detect").ToBool();

            // Without activation or the distributed sequences feature, any alternative root folder
            // from configuration or arguments is cleared.
            if (_engine.License.IsActivated == false || _engine.License.GetLicenseValue("lickey_feature_distributed_sequences").ToBool() == false)
            {
                this.Configuration.AltRootFolder = string.Empty;
            }

        }
    }
}
