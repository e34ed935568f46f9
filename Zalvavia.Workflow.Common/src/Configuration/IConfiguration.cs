/*
 * Declares the configuration contract the workflow code reads: the run Context, the raw Settings
 * dictionary, resolved directories and paths, typed logging, licensing and report options, and
 * helpers such as GetColor. It extends the extension-contract interface with the same simple name,
 * which is why the base is written with its namespace. OfflineValidation is the only property with
 * a setter, so it is the one value callers can change through this interface.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using Zalvavia.Configuration;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Configuration;

namespace Zalvavia.Workflow.Common.Configuration
{
    /// <summary>
    /// Each member has a folder name in
    /// WorkflowEngineConfigurationConstants.ConfigBaseDirectoryNames.
    /// </summary>
    public enum Context
    {
        Automator,
        EValidator,
        Solution,
        LiveEngine
    }

    public interface IConfiguration : Engine.ExtensionContracts.v1.Configuration.IConfiguration
    {
        Context Context { get; }

        IReadOnlyDictionary<string, string> Settings { get; }

        IEnumerable<string> ExtensionDirectories { get; }

        string StylesDirectory { get; }

        string ResourcesDirectory { get; }

        string ProfilesDirectory { get; }

        string ProfileSchemaPath { get; }

        string AutoDetectMappingsPath { get; }

        string StartupParamsDirectory { get; }

        string SystemVersion { get; }
        string SystemVersionRaw { get; }

        bool OfflineValidation { get; set; }

        IConfigFileSystem ConfigFileSystem { get; }

        bool RepeatRestoreAfterInit { get; }

        bool IncludeSecretsInLog { get; }

        IEnumerable<string> SecretVariablePrefixes { get; }

        string ReportPrefix { get; }

        string ConfigPackageVersion { get; }

        string OverrideSuccessColor { get; }

        string LogFilePath { get; }

        bool LogEnabled { get; }

        bool LogSeparation { get; }

        int LogSplitBytes { get; }

        string LogLevel { get; }

        string LogMessageFormat { get; }

        IReadOnlyDictionary<string, IBackboneDefinition> BackboneDefinitions { get; }

        string GetDefaultConfigPathForUser();

        Color GetColor(string color, string defaultColor);

        string SerialNumber { get; }

        string RevokedLicenses { get; }

        string HardwareSignatureFilter { get; }

        string RequiredLicenseKey { get; }

        bool IgnoreSerialNumber { get; }

        bool SkipProfileValidation { get; }

        bool IsSolutionContext { get; }

        bool SaveResultsInDatabase { get; }

        TimeZoneInfo UserFallbackTimeZone { get; }

        /// <summary>
        /// Exposed as a property rather than thrown, so callers can read its Reason without a try
        /// block.
        /// </summary>
        EngineAuthorizationException EngineAuthorizationException { get; }

        ConfigurationUpdateMode ConfigurationUpdateMode { get; }

        IEnumerable<string> AllowedBrowsers { get; }

        IEnumerable<string> ProfilesWhichUseOriginalAppPathInReport { get; }

        void CleanupTempFolder();
    }

    /// <summary>
    /// Not a flags enum. Off shares value 2 with Disabled, so Enum.Parse of either name gives the
    /// same value, and ToString of 2 may return either name.
    /// </summary>
    public enum ConfigurationUpdateMode
    {
        Manual,
        Automatic,
        Disabled,
        Forced,

        /// <summary>
        /// The name the engine uses for its default: no configuration updates, as Disabled.
        /// </summary>
        Off = Disabled,
    }
}
