/*
 * Keeps a per-user overlay of selected settings on top of the XML configuration it inherits from.
 * A fixed set of keys is served from a private dictionary. At construction that dictionary is
 * seeded from a user file under local application data or, failing that, from the central
 * settings; every other key falls through to the base lookup. Typed properties read through the
 * overridden Get and write only to the dictionary, so changes persist only when Save rewrites the
 * appSettings section of the user file. The recent-item lists are split from pipe-separated
 * strings on construction and joined back on Save.
 */
using Zalvavia.Configuration;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Configuration;
using Zalvavia.Workflow.Common.Configuration;
using Microsoft.Extensions.Logging;

using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Zalvavia.Workflow.Engine.Configuration
{
    public sealed class UserConfiguration : SystemXmlConfiguration, IUserConfiguration
    {
        private const string RootElement = "configuration";
        private const string ZalvaviaFolder = "ZALVAVIA Life Sciences";
        /// <summary>
        /// Only these keys are read from the per-user dictionary in Get and copied from the central
        /// settings when seeding it. A key missing here always comes from the base configuration,
        /// even if the user file contains it.
        /// </summary>
        private static readonly IReadOnlySet<string> UserSpecificSettings = new HashSet<string>
            {
                "profile",
                "binder",
                "culture",
                "recent_profiles",
                "recent_apps",
                "recent_batchlists",
                "serial_number",
                "report",
                "application",
                "report_compress",
                "config_key_report_copyziptoapp",
                "report_keep_xml",
                "generate_pdf_report",
                "offline_validation",
                "report_create_date_time_folder",
                "use_baseline_optimization",
                "prompt_before_starting_triggered_profile",
                "use_auto_detection",
                "alt_root_folder",
                "r_use_new_reporting",
                "proxy_url",
                "proxy_domain",
                "proxy_user",
                "proxy_password",
                "proxy_password_cert_store",
                "proxy_encrypt_password",
                "proxy_bypass",
                "proxy_show_dialog_on_start",
                "proxy_use_default_credentials",
                "workS_quickBarSettings",
                "initial_sequence_number",
                "max_parallel_validations_in_batch_processing",
                "prefer_extended_profiles",
            };

        /// <summary>
        /// Full path of the user file, fixed in the constructor; Save writes here and creates the
        /// folder if needed.
        /// </summary>
        private readonly string _path;
        /// <summary>
        /// Held as live lists that callers edit in place; they are folded back into the dictionary
        /// as pipe-joined strings only when Save runs.
        /// </summary>
        public List<string> RecentProfiles { get; }
        public List<string> RecentLists { get; }
        public List<string> RecentApplications { get; set; }

        /// <summary>
        /// Getters pass their default into the overridden Get, which tries the dictionary first and
        /// otherwise the base lookup; setters change only the in-memory dictionary until Save.
        /// </summary>
        public string Culture
        {
            get => Get("culture", "en-US");
            set => _settings["culture"] = value;
        }

        public string Profile
        {
            get => Get("profile", string.Empty);
            set => _settings["profile"] = value;
        }

        public string ProfileBinder
        {
            get => Get("binder", string.Empty);
            set => _settings["binder"] = value;
        }

        public override string SerialNumber
        {
            get => Get("serial_number", string.Empty);
            set => _settings["serial_number"] = value;
        }

        public string ReportFolder
        {
            get => Get("report", string.Empty);
            set => _settings["report"] = value;
        }

        public string ApplicationPath
        {
            get => Get("application", string.Empty);
            set => _settings["application"] = value;
        }

        /// <summary>
        /// Boolean setters store bool.ToString() text, "True" or "False", which is what Save writes
        /// out.
        /// </summary>
        public bool CompressReportsToZip
        {
            get => Get("report_compress", false);
            set => _settings["report_compress"] = value.ToString();
        }

        public bool CopyZipToAppFolder
        {
            get => Get("config_key_report_copyziptoapp", false);
            set => _settings["config_key_report_copyziptoapp"] = value.ToString();
        }

        public bool KeepXmlReports
        {
            get => Get("report_keep_xml", false);
            set => _settings["report_keep_xml"] = value.ToString();
        }

        public bool GeneratePdfReport
        {
            get => Get("generate_pdf_report", false);
            set => _settings["generate_pdf_report"] = value.ToString();
        }

        public override bool OfflineValidation
        {
            get => Get("offline_validation", false);
            set => _settings["offline_validation"] = value.ToString();
        }

        public bool CreateDateTimeFolder
        {
            get => Get("report_create_date_time_folder", false);
            set => _settings["report_create_date_time_folder"] = value.ToString();
        }

        public bool UseBaselineOptimization
        {
            get => Get("use_baseline_optimization", false);
            set => _settings["use_baseline_optimization"] = value.ToString();
        }

        public bool PromptBeforeStartingTriggeredProfile
        {
            get => Get("prompt_before_starting_triggered_profile", false);
            set => _settings["prompt_before_starting_triggered_profile"] = value.ToString();
        }

        public bool UseAutoDetection
        {
            get => Get("use_auto_detection", false);
            set => _settings["use_auto_detection"] = value.ToString();
        }

        public string AltRootFolder
        {
            get => Get("alt_root_folder", string.Empty);
            set => _settings["alt_root_folder"] = value;
        }

        public bool UseNewReporting
        {
            get => Get("r_use_new_reporting", false);
            set => _settings["r_use_new_reporting"] = value.ToString();
        }

        public string ProxyUrl
        {
            get => Get("proxy_url", string.Empty);
            set => _settings["proxy_url"] = value;
        }

        public string ProxyDomain
        {
            get => Get("proxy_domain", string.Empty);
            set => _settings["proxy_domain"] = value;
        }

        public string ProxyUser
        {
            get => Get("proxy_user", string.Empty);
            set => _settings["proxy_user"] = value;
        }

        public string ProxyPassword
        {
            get => Get("proxy_password", string.Empty);
            set => _settings["proxy_password"] = value;
        }

        public string ProxyPasswordCertStore
        {
            get => Get("proxy_password_cert_store", string.Empty);
            set => _settings["proxy_password_cert_store"] = value;
        }

        /// <summary>
        /// Unlike the other flags, the four proxy switches pass true as their default.
        /// </summary>
        public bool ProxyEncryptPassword
        {
            get => Get("proxy_encrypt_password", true);
            set => _settings["proxy_encrypt_password"] = value.ToString();
        }

        public bool ProxyBypass
        {
            get => Get("proxy_bypass", true);
            set => _settings["proxy_bypass"] = value.ToString();
        }

        public bool ProxyShowDialogOnStart
        {
            get => Get("proxy_show_dialog_on_start", true);
            set => _settings["proxy_show_dialog_on_start"] = value.ToString();
        }

        public bool ProxyUseDefaultCredentials
        {
            get => Get("proxy_use_default_credentials", true);
            set => _settings["proxy_use_default_credentials"] = value.ToString();
        }

        /// <summary>
        /// Kept as a string with default "0000", so leading zeros are preserved.
        /// </summary>
        public string InitialSequenceNumber
        {
            get => Get("initial_sequence_number", "0000");
            set => _settings["initial_sequence_number"] = value;
        }

        public string WorkstationQuickBarSettings
        {
            get => Get("workS_quickBarSettings", string.Empty);
            set => _settings["workS_quickBarSettings"] = value;
        }

        public bool PreferExtendedProfiles
        {
            get => Get("prefer_extended_profiles", false);
            set => _settings["prefer_extended_profiles"] = value.ToString();
        }

        /// <summary>
        /// Defaults to 1 and is stored as decimal text, e.g. 4 becomes "4".
        /// </summary>
        public int MaxParallel
        {
            get => Get("max_parallel_validations_in_batch_processing", 1);
            set => _settings["max_parallel_validations_in_batch_processing"] = value.ToString();
        }

        public UserConfiguration(ILogger<UserConfiguration> logger, Common.Configuration.Context context, IConfigFileSystem configFileSystem, ILocalization localization) : base(logger, context, configFileSystem, localization)
        {
            // Starts empty so that the overridden Get, which the constructor calls below, can
            // consult the dictionary before anything is loaded.
            _settings = new Dictionary<string, string>();
            // The file lives under LocalApplicationData/ZALVAVIA Life Sciences/<context
            // folder>/<config file name>, so each Context has its own user file.
            _path = Path.Combine(
                Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create),
                ZalvaviaFolder,
                WorkflowEngineConfigurationConstants.ConfigBaseDirectoryNames[Context],
                SystemConfigFileName);

            var loadedFromFile = false;
            // delete_user_config is not a user-specific key, so it is read from the base
            // configuration; when true, the user file is ignored and the central values are used
            // instead.
            if (!Get("delete_user_config", false) && File.Exists(_path))
            {
                try
                {
                    var doc = XDocument.Load(_path);
                    // The settings read from the file replace the empty dictionary wholesale,
                    // including any keys outside the user-specific set. User-specific keys the
                    // file lacks are then copied from the central settings, so a file without
                    // proxy_url still gets the central value if there is one.
                    _settings = ReadSettings(doc);
                    foreach (var setting in UserSpecificSettings)
                    {
                        if (!_settings.ContainsKey(setting) && Settings.TryGetValue(setting, out var value))
                        {
                            _settings[setting] = value;
                        }
                    }

                    loadedFromFile = true;
                }
                catch (Exception ex)
                {
                    // An unreadable or malformed file leaves loadedFromFile false, so the seeding
                    // below still runs.
                    Logger.LogWarning(ex, "Unable to load user configuration file from '{path}'. Will fallback to central configuration file.", _path);
                }
            }

            if (!loadedFromFile)
            {
                // Fallback path: only the user-specific keys are copied from the central settings,
                // leaving every other key to the base lookup.
                foreach (var setting in Settings)
                {
                    if (UserSpecificSettings.Contains(setting.Key))
                    {
                        _settings[setting.Key] = setting.Value;
                    }
                }
            }

            // change SerialNumber when it is different from central configuration SerialNumber
            var centralSN = base.Get<string>("serial_number", string.Empty);
            // Worked case: central "B" and user "A" gives "B"; an empty central number keeps the
            // user value, so it never erases a per-user one.
            var userSN = Get("serial_number", string.Empty);
            if (!string.IsNullOrEmpty(centralSN) && centralSN != userSN)
            {
                _settings["serial_number"] = centralSN;
            }

            // RemoveEmptyEntries drops blanks, so "a||b|" yields [a, b] and an empty setting
            // yields an empty list.
            RecentProfiles = Get("recent_profiles", string.Empty).Split('|', StringSplitOptions.RemoveEmptyEntries).ToList();

            var recentApplications = Get("recent_apps", string.Empty).Split('|', StringSplitOptions.RemoveEmptyEntries);
            RecentApplications = recentApplications.ToList();

            RecentLists = Get("recent_batchlists", string.Empty).Split('|', StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        /// <summary>
        /// Assigned in the constructor, either from the file or as a fresh dictionary; readonly
        /// fixes only the reference, and its contents change through the setters and Save.
        /// </summary>
        private readonly Dictionary<string, string> _settings;

        public override T Get<T>(string appSettingName, [AllowNull] T defaultValue)
        {
            // The key must be both user-specific and present in the dictionary; otherwise, e.g.
            // for proxy_url missing from the dictionary, the base configuration answers with the
            // same default.
            if (UserSpecificSettings.Contains(appSettingName) && _settings.TryGetValue(appSettingName, out var value))
            {
                return ConvertValue(appSettingName, value, defaultValue);
            }

            return base.Get(appSettingName, defaultValue);
        }

        public void Save()
        {
            // The lists are serialized first so that the write below reflects edits made to them
            // since construction.
            _settings["recent_profiles"] = string.Join('|', RecentProfiles);
            _settings["recent_apps"] = string.Join('|', RecentApplications);
            _settings["recent_batchlists"] = string.Join('|', RecentLists);

            XDocument? doc = null;
            if (File.Exists(_path))
            {
                try
                {
                    // The old file is reloaded so that anything outside appSettings is kept; if it
                    // cannot be parsed, a fresh document is built instead.
                    doc = XDocument.Load(_path);
                }
                catch (Exception ex)
                {
                    Logger.LogWarning(ex, "Unable to load old user configuration file from '{path}'.", _path);
                }
            }

            if (doc is null)
            {
                doc = new XDocument(
                    new XElement(RootElement,
                        new XElement(AppSettingsElement)));
            }

            // Taken from the first appSettings element anywhere in the document, whether loaded or
            // freshly built.
            var appSettings = doc.XPathSelectElement("//appSettings")!;
            appSettings.RemoveAll(); // remove all old settings (this also removes default values)
            // Every dictionary entry is written, including keys from the user file outside the
            // user-specific set, so those keys survive a save.
            foreach (var setting in _settings)
            {
                var value = setting.Value;
                if (setting.Key == "proxy_password")
                {
                    // Passwords without the /!!!/ marker are written as empty text, while the
                    // in-memory value stays unchanged.
                    if (!value.Contains("/!!!/"))
                    {
                        // backwards compatibility, don't save old passwords without cert
                        value = string.Empty;
                    }
                }

                appSettings.Add(
                    new XElement(AppSettingsSettingElement,
                        new XAttribute(AppSettingsSettingKeyAttribute, setting.Key),
                        new XAttribute(AppSettingsSettingValueAttribute, value)));
            }

            // The folder under local application data may not exist yet on the first save, e.g.
            // when settings were seeded from the central file.
            var path = Path.GetDirectoryName(_path);
            if (!Directory.Exists(path) && path != null)
            {
                Directory.CreateDirectory(path);
            }

            // Overwrites the user file in place with the full document.
            doc.Save(_path);
        }
    }
}
