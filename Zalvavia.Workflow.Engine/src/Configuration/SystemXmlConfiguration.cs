/*
 * Reads the engine settings for one context from the appSettings of system.config, opened through
 * the injected config file system, and exposes them as typed properties and through Get with
 * defaults and lenient conversion. The constructor does all the work in a fixed order: it picks
 * the base directory for the context, fills the settings dictionary, derives directories and flags
 * from it, loads backbone definitions, resolves the fallback time zone, checks version.xml and the
 * running assembly against it, and finally reads the configuration package version. The settings
 * must be read first because every GetInternal call looks them up. An authorization failure while
 * checking version.xml is stored in EngineAuthorizationException instead of being thrown, so
 * construction still completes.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Xml.Linq;
using System.Xml.XPath;
using Zalvavia.Configuration;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Common.Configuration;
using Zalvavia.Workflow.Common.Extensions;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using TimeZoneConverter;
using static Zalvavia.Workflow.Backbones.BackboneDefinition;
using static Zalvavia.Workflow.Common.StringExtensions;

namespace Zalvavia.Workflow.Engine.Configuration;

/// <summary>
/// Provides access to system configuration.
/// </summary>
public class SystemXmlConfiguration : Zalvavia.Workflow.Common.Configuration.IConfiguration, ExtensionContracts.v1.Configuration.IConfiguration
{
    // config extensions
    public const string AutomatorModulesDirectoryName = "AutomatorModules";
    public const string ResourcesDirectoryName = "Resources";
    protected const string SystemConfigFileName = "system.config";
    /// <summary>
    /// Separator for list-valued settings such as workflow_extensions, secret_variable_prefixes and
    /// allowed_browsers. The persistence exclude list is split on commas instead.
    /// </summary>
    protected const char ListSeparatorChar = '|';
    /// <summary>
    /// These four names select settings written as add elements under appSettings, for example an
    /// element with key log_enabled and value yes.
    /// </summary>
    protected const string AppSettingsElement = "appSettings";
    protected const string AppSettingsSettingElement = "add";
    protected const string AppSettingsSettingKeyAttribute = "key";
    protected const string AppSettingsSettingValueAttribute = "value";
    private const string I18NTxtReportNamePrefix = "__I18N_REPORT_REPORT_PREFIX";

    // Version.XML
    private const string VersionXmlFileName = "version.xml";
    /// <summary>
    /// RSA public key that XmlHelper.VerifyXmlFile uses to check the signature of version.xml.
    /// </summary>
    private const string VersionXmlPublicKey =
        "<RSAKeyValue><Modulus>7RnuOz/IPS9ZW+A3OM1whawjABwas81fKokbQHSZPwL52zZXqxkZjPeykjYV/ZcCzF8A2kTGH56L6T0YcAQ5vt4d2nOGUf9JmbAO5IpoF05rrj9g/84r5Hl+B8DSPpy+kKqSIoLm0/pRdxtJrdNJGt7BIUIg+QWEeDn4cgy9IH8=</Modulus><Exponent>AQAB</Exponent></RSAKeyValue>";
    private const string VersionXmlSystemElement = "system";
    private const string VersionXmlComponentElement = "component";
    private const string VersionXmlComponentAdditionalInfoAttribute = "additional_info";
    private const string VersionXmlComponentLicenseKeyAttribute = "lickey";
    /// <summary>
    /// Certificate subject that the signing certificate of the running assembly must equal exactly
    /// (ordinal string comparison) before a services component entry is accepted.
    /// </summary>
    private const string AcceptableAssemblySigningSubject =
        "CN=ZALVAVIA Bridge Software GmbH, O=ZALVAVIA Bridge Software GmbH, L=Frankfurt am Main, S=Hessen, C=DE";

    private const string ConfigurationPackageXmlFileName = "ConfigurationPackage.xml";
    private const string StylesDirectoryName = "Styles";
    private const string ProfilesDirectoryName = "Profiles";
    private const string ProfileSchemaName = "profile.xsd";
    private const string AutoDetectMappingsFileName = "AutoDetectMappings.xml";
    private const string DtdDirectoryName = "DTD";
    private const string DefinitionsFileName = "Definitions.xml";
    private const string RepositoriesDirectoryName = "Repositories";
    private const string JobsDirectoryName = "Jobs";
    private const string StartupParamsDirectoryName = "StartupParams";

    /// <summary>
    /// Protected so that derived configurations can log through the same category.
    /// </summary>
    protected readonly ILogger<SystemXmlConfiguration> Logger;
    private readonly ILocalization _localization;
    /// <summary>
    /// Relative directory for the current context. All configuration files are combined from it and
    /// opened through ConfigFileSystem, while ConfigPath holds the absolute folder.
    /// </summary>
    private readonly string _baseDirectory;

    /// <summary>
    /// Filled once by ReadSettings in the constructor and only read afterwards.
    /// </summary>
    private readonly Dictionary<string, string> _settings;
    /// <summary>
    /// Backing fields let the virtual OfflineValidation and SerialNumber properties be overridden
    /// while the constructor still sets the values read from settings.
    /// </summary>
    private bool _offlineValidation;
    private string _serialNumber;

    #region Properties

    /// <summary>
    /// Formatted by ExtractSystemVersion, while SystemVersionRaw keeps the version attribute
    /// unchanged. Both stay empty if version.xml is missing or invalid.
    /// </summary>
    public string SystemVersion { get; private set; } = string.Empty;
    public string SystemVersionRaw { get; private set; } = string.Empty;
    /// <summary>
    /// Text of the first licenseDetails/revocationList element in version.xml.
    /// </summary>
    public string RevokedLicenses { get; private set; } = string.Empty;
    public string HardwareSignatureFilter { get; private set; } = string.Empty;

    public string ConfigPath { get; set; }
    public Context Context { get; }

    /// <inheritdoc />
    public IReadOnlyDictionary<string, string> Settings => _settings;

    public IEnumerable<string> ExtensionDirectories { get; }

    public string StylesDirectory { get; }
    public string ResourcesDirectory { get; }
    public string ProfilesDirectory { get; }
    public string ProfileSchemaPath { get; }
    public string AutoDetectMappingsPath { get; }

    /// <summary>
    /// Gets the directory holding the startup parameters of jobs.
    /// </summary>
    public string StartupParamsDirectory { get; }

    /// <summary>
    /// Stays null when ConfigurationPackage.xml is absent or has no /configuration/version element.
    /// </summary>
    public string ConfigPackageVersion { get; }

    /// <inheritdoc />
    public virtual bool OfflineValidation
    {
        get => _offlineValidation;
        set => _offlineValidation = value;
    }

    public IConfigFileSystem ConfigFileSystem { get; }
    public bool RepeatRestoreAfterInit { get; }
    public bool IncludeSecretsInLog { get; }
    public IEnumerable<string> SecretVariablePrefixes { get; }
    public string ReportPrefix { get; }
    public string OverrideSuccessColor { get; }
    public string LogFilePath { get; }
    public bool LogEnabled { get; }
    public bool LogSeparation { get; }
    public int LogSplitBytes { get; }
    public string LogLevel { get; }
    public string LogMessageFormat { get; }

    public IReadOnlyDictionary<string, IBackboneDefinition> BackboneDefinitions { get; }

    /// <inheritdoc />
    public virtual string SerialNumber
    {
        get => _serialNumber;
        set => _serialNumber = value;
    }

    /// <summary>
    /// Taken from the lickey attribute of the matched component and cleared again when its
    /// additional info contains override.
    /// </summary>
    public string RequiredLicenseKey { get; private set; }
    public bool IgnoreSerialNumber { get; private set; }
    public bool SkipProfileValidation { get; private set; }
    public bool IsSolutionContext { get; }
    public bool SaveResultsInDatabase { get; }
    public TimeZoneInfo UserFallbackTimeZone { get; }
    /// <summary>
    /// Null when version.xml was verified and the running assembly was registered. Otherwise it
    /// holds the failure, and the properties that LoadVersionXml had not yet set keep their
    /// defaults.
    /// </summary>
    public EngineAuthorizationException EngineAuthorizationException { get; }
    public ConfigurationUpdateMode ConfigurationUpdateMode { get; }
    public IEnumerable<string> AllowedBrowsers { get; }
    public IEnumerable<string> ProfilesWhichUseOriginalAppPathInReport { get; }

    private readonly string[] _variablePersistenceExcludedPrefixes;

    public IEnumerable<string> VariablePersistenceExcludedPrefixes => _variablePersistenceExcludedPrefixes;
    #endregion

    /// <summary>
    /// Builds a per-user folder under local application data. The fixed relative path is used
    /// unchanged when ConfigPath is empty or already ends with the Automator folder. Otherwise the
    /// Automator segment is replaced by the last folder name of ConfigPath. For example, a
    /// ConfigPath ending in \Solution gives the same vendor path with Solution in place of
    /// Automator.
    /// </summary>
    public string GetDefaultConfigPathForUser()
    {
        var localAppDataPath = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
        if (!string.IsNullOrEmpty(ConfigPath) &&
            !ConfigPath.EndsWith("ZALVAVIA Life Sciences\\Automator\\") &&
            !ConfigPath.EndsWith("ZALVAVIA Life Sciences\\Automator"))
        {
            var configurationFolderName = new DirectoryInfo(ConfigPath).Name;
            return Path.Combine(localAppDataPath, @"ZALVAVIA Life Sciences\Automator\"
                .Replace("Automator", configurationFolderName));
        }

        return Path.Combine(localAppDataPath, @"ZALVAVIA Life Sciences\Automator\");
    }

    public SystemXmlConfiguration(ILogger<SystemXmlConfiguration> logger, Context context, IConfigFileSystem configFileSystem, ILocalization localization)
    {
        Logger = logger;
        _localization = localization;
        Context = context;
        ConfigFileSystem = configFileSystem;
        // Every relative path below starts from this per-context directory name.
        _baseDirectory = WorkflowEngineConfigurationConstants.ConfigBaseDirectoryNames[Context];

        // since LE=185 we always use ZalvaviaConfigFolder.Path
        ConfigPath = Path.Combine(ZalvaviaConfigFolder.Path, _baseDirectory);
        Logger.LogInformation("Using configuration path '{configPath}' for context '{context}'.", ConfigPath, context);

        // initialize folders
        ResourcesDirectory = Path.Combine(_baseDirectory, ResourcesDirectoryName);
        StylesDirectory = Path.Combine(_baseDirectory, StylesDirectoryName);
        ProfilesDirectory = Path.Combine(_baseDirectory, ProfilesDirectoryName);
        ProfileSchemaPath = Path.Combine(ProfilesDirectory, ProfileSchemaName);
        AutoDetectMappingsPath = Path.Combine(ProfilesDirectory, AutoDetectMappingsFileName);
        StartupParamsDirectory = Path.Combine(_baseDirectory, RepositoriesDirectoryName, JobsDirectoryName, StartupParamsDirectoryName);

        // Everything up to the end of the constructor, including the version.xml check, runs while
        // this stream is open.
        using (var stream = configFileSystem.OpenStream(Path.Combine(_baseDirectory, SystemConfigFileName)))
        {
            var document = XDocument.Load(stream);

            // read settings
            _settings = ReadSettings(document);

            // initialize extension properties
            var extensionDirectories = new List<string>();
            // The nearest Extensions folder found on disk comes first, followed by the folders
            // listed in workflow_extensions. For example, "a|b||c" adds a, b and c, because empty
            // entries are removed.
            var extensionsDirectory = FindExtensionsDirectory();
            if (extensionsDirectory != null)
                extensionDirectories.Add(extensionsDirectory);
            extensionDirectories.AddRange(GetInternal("workflow_extensions", string.Empty).Split(ListSeparatorChar, StringSplitOptions.RemoveEmptyEntries));

            ExtensionDirectories = extensionDirectories.ToArray();


            // Each GetInternal call returns the given default when the key is absent, empty or not
            // convertible to the default's type.
            _serialNumber = GetInternal("serial_number", string.Empty);
            _offlineValidation = GetInternal("offline_validation", false);
            RepeatRestoreAfterInit = GetInternal("repeat_restore_after_init", true);
            IncludeSecretsInLog = GetInternal("include_secrets_in_log", false);
            SecretVariablePrefixes = GetInternal("secret_variable_prefixes", string.Empty).Split(ListSeparatorChar, StringSplitOptions.RemoveEmptyEntries);

            // The default prefix is localized, and whichever value is used has its surrounding
            // whitespace trimmed.
            ReportPrefix = GetInternal("report_prefix", localization.Get(I18NTxtReportNamePrefix)).Trim();

            OverrideSuccessColor = GetInternal("override_success_color", string.Empty);

            // Comma-separated, so "tmp_,pwd_" gives two prefixes, and an empty setting gives an
            // empty array.
            _variablePersistenceExcludedPrefixes = GetInternal("jobhandler_svc_persistence_exclude_list", string.Empty).Split(',', StringSplitOptions.RemoveEmptyEntries);

            SaveResultsInDatabase = GetInternal("jobhandler_svc_save_results_in_database", false);

            // log settings
            LogFilePath = GetInternal("log", string.Empty);
            LogEnabled = GetInternal("log_enabled", false);
            LogSeparation = GetInternal("log_separation", false);
            // int.MaxValue is used when log_split_bytes is missing or not a valid integer.
            LogSplitBytes = GetInternal("log_split_bytes", int.MaxValue);
            LogLevel = GetInternal("log_level", "Info");
            LogMessageFormat = GetInternal("log_message_format", string.Empty);

            // This path is checked from the root of the config file system, not from
            // _baseDirectory.
            IsSolutionContext = ConfigFileSystem.FileExists(Path.Combine("Foundation", "CurrentConfig", "servicehosts.xml"));

            AllowedBrowsers = GetInternal("allowed_browsers", string.Empty).Split(ListSeparatorChar, StringSplitOptions.RemoveEmptyEntries);

            ProfilesWhichUseOriginalAppPathInReport = GetInternal("use_original_app_path_in_report", string.Empty).Split(ListSeparatorChar, StringSplitOptions.RemoveEmptyEntries);

            var configurationUpdateModeString = GetInternal("configuration_update_mode", ConfigurationUpdateMode.Off.ToString());
            // Parsing ignores case, so "automatic" and "Automatic" match the same member. Any
            // unparsable text falls back to Off.
            ConfigurationUpdateMode = Enum.TryParse<ConfigurationUpdateMode>(configurationUpdateModeString, ignoreCase: true, out var resultUpdateMode) ? resultUpdateMode : ConfigurationUpdateMode.Off;


            BackboneDefinitions = GetBackboneDefinitions();

            // UTC is set first so that it stays in effect when the setting is empty or the lookup
            // below throws. TZConvert accepts both Windows and IANA zone ids.
            UserFallbackTimeZone = TimeZoneInfo.Utc;
            string fallbackTimeZoneString = GetInternal("user_timezone_fallback", string.Empty);
            try
            {
                if (!string.IsNullOrEmpty(fallbackTimeZoneString))
                {
                    this.UserFallbackTimeZone = TZConvert.GetTimeZoneInfo(fallbackTimeZoneString);
                }
            }
            catch (Exception e)
            {
                logger.LogDebug(e, "Unable to parse fallback time zone '{fallbackTimeZoneString}'. Using UTC as fallback time zone.", fallbackTimeZoneString);
            }

            // Only authorization failures are captured here. Other exceptions from LoadVersionXml,
            // such as malformed XML, still escape the constructor.
            try
            {
                LoadVersionXml();
            }
            catch (EngineAuthorizationException ex)
            {
                EngineAuthorizationException = ex;
            }

            // ConfigPackageVersion is only assigned when this file exists.
            var configurationPackageXmlPath = Path.Combine(_baseDirectory, ConfigurationPackageXmlFileName);

            if (ConfigFileSystem.FileExists(configurationPackageXmlPath))
            {
                using (var packageStream = ConfigFileSystem.OpenStream(configurationPackageXmlPath))
                {
                    var configurationPackageXml = XDocument.Load(packageStream);
                    this.ConfigPackageVersion = configurationPackageXml.XPathSelectElement("/configuration/version")?.Value;
                }
            }
        }
    }

    /// <summary>
    /// Loads version.xml file into system configuration and verifies its signature.
    /// </summary>
    private void LoadVersionXml()
    {
        // Stays false when version.xml does not exist, so a missing file is reported as
        // VersionFileInvalid just like a bad signature.
        bool validVersionXml = false;

        var versionXmlPath = Path.Combine(_baseDirectory, VersionXmlFileName);
        if (ConfigFileSystem.FileExists(versionXmlPath))
        {
            // The whole file is read as UTF-8 text and checked against the fixed public key before
            // anything in it is used.
            using (var stream = ConfigFileSystem.OpenStream(versionXmlPath))
            using (var reader = new StreamReader(stream, System.Text.Encoding.UTF8))
                validVersionXml = XmlHelper.VerifyXmlFile(reader.ReadToEnd(), VersionXmlPublicKey, true);
        }

        if (!validVersionXml)
            throw new EngineAuthorizationException(EngineAuthorizationExceptionReason.VersionFileInvalid,
                _localization.Get("i18n_usage_not_licensed_version_file_invalid"));

        // The file is opened a second time for parsing, and the finally block disposes this
        // stream.
        var versionFile = ConfigFileSystem.OpenStream(versionXmlPath);
        try
        {
            var versionDocument = XDocument.Load(versionFile);
            try
            {
                // A missing system element or an unparsable version attribute surfaces as
                // VersionNotAvailable.
                var systemVersion = ExtractSystemVersion(versionDocument, out var systemVersionString);
                SystemVersion = systemVersion;
                SystemVersionRaw = systemVersionString;
            }
            catch (Exception ex)
            {
                throw new EngineAuthorizationException(EngineAuthorizationExceptionReason.VersionNotAvailable,
                    _localization.Get("i18n_usage_not_licensed_version_not_available"), ex);
            }

            // Picks the entry assembly, then the calling assembly, then the executing assembly,
            // moving on whenever FullName is null or empty. Its full name is what the component
            // entries are matched against.
            var assembly = Assembly.GetEntryAssembly();
            if (string.IsNullOrEmpty(assembly?.FullName))
            {
                assembly = Assembly.GetCallingAssembly();
            }
            if (string.IsNullOrEmpty(assembly.FullName))
            {
                assembly = Assembly.GetExecutingAssembly();
            }

            var assemblyName = assembly.FullName.Substring(0, assembly.FullName.IndexOf(','));

            bool callerFound = false;

            var additionalInfo = string.Empty;
            // When a Debug element exists under system, components under licenseDetails are
            // matched by name without a signature check. Otherwise components under services must
            // match the full assembly name and pass the certificate check.
            if (versionDocument.XPathSelectElement("//system/Debug") != null)
            {
                foreach (var componentElement in versionDocument.XPathSelectElements("//system/licenseDetails/component"))
                {
                    if (assembly.FullName.StartsWith(componentElement.GetAttributeValueOrDefault("name", "") + ","))
                    {
                        callerFound = true;
                        additionalInfo = componentElement.GetAttributeValueOrDefault(VersionXmlComponentAdditionalInfoAttribute, "");
                        RequiredLicenseKey = componentElement.GetAttributeValueOrDefault(VersionXmlComponentLicenseKeyAttribute, "");
                        // The first matching licenseDetails component wins.
                        break;
                    }
                }
            }
            else
            {
                // There is no break after a successful match, so with several matching components
                // the last one supplies the license key and additional info.
                foreach (var componentElement in versionDocument.XPathSelectElements("//system/services/component"))
                {
                    if (componentElement.GetAttributeValueOrDefault("FullVersion", "")
                            .Equals(assembly.FullName, StringComparison.InvariantCulture))
                    {
                        // perform signature validation unless we are running in a container on a non-Windows platform
                        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows) || !ZalvaviaEnvironment.IsContainer)
                        {
                            // The certificate comes from the Authenticode signature of the file at
                            // assembly.Location. If the file is unsigned, cannot be read or has
                            // the wrong subject, the loop exits. callerFound then stays false
                            // unless an earlier component had already matched.
                            try
                            {
                                using (var callingAssemblyCertificate =
                                       X509Certificate.CreateFromSignedFile(assembly.Location))
                                using (var certificate = new X509Certificate2(callingAssemblyCertificate))
                                {
                                    if (certificate.Subject != AcceptableAssemblySigningSubject)
                                    {
                                        Logger.LogError(
                                            "The calling assembly '{assemblyLocation}' is not signed by a ZALVAVIA certificate.",
                                            assembly.Location);
                                        break;
                                    }
                                }
                            }
                            catch (Exception ex)
                            {
                                Logger.LogError(ex, "Unable to verify signature of calling assembly '{assemblyLocation}'.",
                                    assembly.Location);
                                break;
                            }
                        }

                        callerFound = true;
                        additionalInfo = componentElement.GetAttributeValueOrDefault(VersionXmlComponentAdditionalInfoAttribute, "");
                        RequiredLicenseKey = componentElement.GetAttributeValueOrDefault(VersionXmlComponentLicenseKeyAttribute, "");
                    }
                }
            }

            // Raised both when no component matched and when the matching component failed the
            // signature check.
            if (!callerFound)
                throw new EngineAuthorizationException(EngineAuthorizationExceptionReason.CallerNotRegistered,
                    _localization.Get("i18n_usage_not_licensed_caller_not_registered"));

            // The flags are found by substring search and override is checked first. For example,
            // "no_serial skip_profile_validation" sets IgnoreSerialNumber and
            // SkipProfileValidation but keeps the license key.
            if (additionalInfo.Contains("override"))
            {
                RequiredLicenseKey = null;
                IgnoreSerialNumber = true;
            }
            else if (additionalInfo.Contains("no_serial"))
            {
                IgnoreSerialNumber = true;
            }

            SkipProfileValidation = additionalInfo.Contains("skip_profile_validation");
            // These XPath queries search the whole document, unlike the rooted system lookup.
            RevokedLicenses = versionDocument.XPathSelectElement("//licenseDetails/revocationList")
                .GetElementValueOrDefault("");

            HardwareSignatureFilter = versionDocument.XPathSelectElement("//licenseHardwareCheckSignature")
                .GetElementValueOrDefault("");
        }
        finally
        {
            // Runs on every exit path, including the authorization exceptions thrown above.
            if(versionFile != null)
                versionFile.Dispose();
        }
    }

    /// <summary>
    /// Extracts the system version from the version document.
    /// </summary>
    /// <param name="versionDocument">The version document.</param>
    /// <param name="systemVersionString">The raw system version string.</param>
    /// <returns>The extracted system version without the build number.</returns>
    private string ExtractSystemVersion(XDocument versionDocument, out string systemVersionString)
    {
        // Expects a root versions element with a system child. The version attribute is parsed by
        // System.Version, which throws on empty or malformed text.
        var systemElement = versionDocument.XPathSelectElement($"/versions/{VersionXmlSystemElement}");
        systemVersionString = systemElement.GetAttributeValueOrDefault("version", "");
        var version = new Version(systemVersionString);
        var systemVersionStringSb = new StringBuilder(version.Major.ToString()).Append(".").Append(version.Minor);
        if (version.Build > 0 || version.Revision > 0)
        {
            systemVersionStringSb.Append('.').Append(version.Build.ToString("D1"));
            if (version.Revision > 0)
            {
                systemVersionStringSb.Append('.').Append(version.Revision.ToString("D2"));
            }
        }

        try
        {
            // make sure to display every SUA build as a development version to avoid versions like 17.7 /2 which can easily be interpreted wrong
            if (!systemElement.GetAttributeValueOrDefault("isFinal", "").ToBool())
            {
                // With build="2" and isFinal not true, the result is "17.7 /2 - PRE-RELEASE. NOT
                // FOR PRODUCTION!". If ToBool throws, the catch below leaves the suffix off.
                systemVersionStringSb.Append(" /")
                    .Append(systemElement.GetAttributeValueOrDefault("build", ""))
                    .Append(" - PRE-RELEASE. NOT FOR PRODUCTION!");
            }
        }
        catch (Exception e)
        {
            Logger.LogDebug(e, "Unable to check for final version.");
        }

        return systemVersionStringSb.ToString();
    }

    /// <summary>
    /// Gets the specified setting.
    /// </summary>
    /// <typeparam name="T">The type of the setting.</typeparam>
    /// <param name="appSettingName">Setting name.</param>
    /// <param name="defaultValue">The default value.</param>
    /// <returns>The string.</returns>
    public virtual T Get<T>(string appSettingName, T defaultValue)
    {
        // The constructor calls GetInternal directly, so an override of this virtual method does
        // not change the values read during construction.
        return GetInternal(appSettingName, defaultValue);
    }

    /// <summary>
    /// Gets the specified setting internally.
    /// </summary>
    /// <typeparam name="T">The type of the setting.</typeparam>
    /// <param name="appSettingName">Setting name.</param>
    /// <param name="defaultValue">The default value.</param>
    /// <returns>The T.</returns>
    private T GetInternal<T>(string appSettingName, T defaultValue)
    {
        // A missing key returns the default and is logged at debug level. A present but empty
        // value also ends at the default, through ConvertValue.
        if (!_settings.TryGetValue(appSettingName, out string value))
        {
            Logger.LogDebug("Unable to receive value for setting '{appSettingName}' because it is not available.", appSettingName);
            return defaultValue;
        }

        return ConvertValue(appSettingName, value, defaultValue);
    }

    protected T ConvertValue<T>(string appSettingName, string value, T defaultValue)
    {
        try
        {
            // Boolean text is lowercased and rewritten by substring replacement. For example,
            // "Yes" becomes "true" and "0" becomes "false". Any result that is not exactly true or
            // false fails in ChangeType and falls back to the default.
            if (!string.IsNullOrEmpty(value) && typeof(T) == typeof(bool))
            {
                value = value.ToLowerInvariant().Replace("yes", "true")
                    .Replace("1", "true").Replace("no", "false")
                    .Replace("0", "false");
            }

            // Convert.ChangeType uses the current culture, so "abc" for an int, or an out-of-range
            // number, is caught below and returns the default.
            return string.IsNullOrEmpty(value) ? defaultValue : (T) Convert.ChangeType(value, typeof(T));
        }
        catch (Exception e)
        {
            Logger.LogDebug(e, "Unable to receive value for setting '{appSettingName}'.", appSettingName);
            return defaultValue;
        }
    }

    /// <summary>
    /// Cleans up temporary folder from old files.
    /// </summary>
    public void CleanupTempFolder()
    {
        // Cleanup is skipped only when delete_temp_files_when_closing is explicitly false. It
        // defaults to true.
        if (!Get("delete_temp_files_when_closing", true))
        {
            return;
        }

        // Only files named tmp*.tmp in the user temp folder are considered. Files last written
        // more than two days ago (local time) are deleted, and a failure on one file does not stop
        // the loop.
        foreach (var fileName in Directory.GetFiles(Path.GetTempPath(), "tmp*.tmp"))
        {
            try
            {
                var fileInfo = new FileInfo(fileName);
                if (fileInfo.LastWriteTime.AddDays(2) < DateTime.Now)
                {
                    File.Delete(fileName);
                }
            }
            // We want to ignore any exceptions here (although Microsoft would not agree with that);
            // usually if this fails, it is only because the file is already being used.
            catch
            {
                // ignored
            }
        }
    }

    /// <summary>
    /// Finds the extensions directory in the file hierarchy.
    /// </summary>
    private static string FindExtensionsDirectory()
    {
        // The search starts in the folder of the entry assembly, or in the current directory when
        // there is none. It then walks up to the root, and the first child folder named Extensions
        // (case-insensitive) wins. For example, from C:\App\bin it checks the children of
        // C:\App\bin, then C:\App, then C:\.
        var currentDirectory = Assembly.GetEntryAssembly()?.Location;

        if (currentDirectory != null)
        {
            currentDirectory = Path.GetDirectoryName(currentDirectory);
        }

        if (currentDirectory == null)
        {
            currentDirectory = Directory.GetCurrentDirectory();
        }

        var dir = new DirectoryInfo(currentDirectory);
        while (dir != null)
        {
            foreach (var directory in dir.EnumerateDirectories())
            {
                if ("Extensions".Equals(directory.Name, StringComparison.OrdinalIgnoreCase))
                {
                    return directory.FullName;
                }
            }

            dir = dir.Parent;
        }

        return null;
    }

    private IReadOnlyDictionary<string, IBackboneDefinition> GetBackboneDefinitions()
    {
        // Results are keyed as filled by BackboneDefinition.Load from the version elements under
        // definitions, and names are localized through the callback.
        Dictionary<string, IBackboneDefinition> definitions = new();

        var definitionsPath = Path.Combine(_baseDirectory, DtdDirectoryName, DefinitionsFileName);

        // Default DTD must be present in solution context - even if not specified in configuration
        if (!ConfigFileSystem.FileExists(definitionsPath) && Context != Context.Solution)
            definitionsPath = Path.Combine(WorkflowEngineConfigurationConstants.ConfigBaseDirectoryNames[Context.Solution],
                DtdDirectoryName, DefinitionsFileName);

        if (ConfigFileSystem.FileExists(definitionsPath))
        {
            Load(XDocument.Load(ConfigFileSystem.OpenStream(definitionsPath)), "//definitions/version", definitions,
                (key) => _localization.Get(key));
        }

        return definitions;
    }

    /// <summary>
    /// Reads settings from document.
    /// </summary>
    /// <param name="document">The document.</param>
    /// <returns>The settings.</returns>
    protected Dictionary<string, string> ReadSettings(XDocument document)
    {
        // A later element with the same key overwrites an earlier one. Elements without a key
        // attribute are stored under the empty key, and a missing value becomes empty.
        var settings = new Dictionary<string, string>();
        foreach (var element in document.XPathSelectElements($"//{AppSettingsElement}/{AppSettingsSettingElement}"))
        {
            settings[element.GetAttributeValueOrDefault(AppSettingsSettingKeyAttribute, "")] =
                element.GetAttributeValueOrDefault(AppSettingsSettingValueAttribute, "");
        }

        return settings;
    }

    public Color GetColor(string color, string defaultColor)
    {
        // The setting, or defaultColor when the setting is missing or empty, is read in one of
        // three forms. "255,0,0" is decimal RGB, with components beyond the third ignored.
        // "#FF0000" goes through ColorTranslator.FromHtml. Anything else is passed to
        // Color.FromName.
        string decode = this.Get(color, defaultColor);
        if (!decode.Contains(','))
        {
            if (!decode.StartsWith('#'))
            {
                return Color.FromName(decode);
            }

            return ColorTranslator.FromHtml(decode);
        }

        string[] split = decode.Split(',');
        return Color.FromArgb(Convert.ToInt32(split[0]), Convert.ToInt32(split[1]), Convert.ToInt32(split[2]));
    }
}
