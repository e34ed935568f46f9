using System.Configuration;
using Path = System.IO.Path;

namespace Zalvavia.eValidator.SharedLib.Models.Configuration
{
    /// <summary>
    /// Reads the allowed application path prefixes from a mapped exe configuration file once, at
    /// construction.
    /// </summary>
    public class ValidatorConfiguration : IValidatorConfiguration
    {
        public IEnumerable<string> AllowedApplicationPaths { get; }

        public ValidatorConfiguration(string configurationFile, ConfigurationUserLevel userLevel)
        {
            var fileMap = new ExeConfigurationFileMap { ExeConfigFilename = configurationFile };
            var configure = ConfigurationManager.OpenMappedExeConfiguration(fileMap, userLevel);
            var appSettings = configure.AppSettings.Settings;

            // The setting is a single string split on "|"; for example "C:\A|D:\B" gives two
            // prefixes.
            AllowedApplicationPaths = ReadListSetting(appSettings, "allowed_application_paths", ["|"]);
        }

        private IEnumerable<string> ReadListSetting(KeyValueConfigurationCollection appSettings, string settingName, string[] separators)
        {
            // A missing key gives an empty list, which later means every path is allowed.
            if (!appSettings.AllKeys.Any(key => key.Equals(settingName)))
            {
                return [];
            }

            // Empty pieces are dropped, so "C:\A||" yields only "C:\A".
            var setting = appSettings[settingName].Value.Split(separators, StringSplitOptions.RemoveEmptyEntries);
            return setting;
        }

        public bool IsApplicationPathAllowed(string applicationPath)
        {
            // With no path, or with no prefixes configured, the check passes rather than blocks.
            if (string.IsNullOrEmpty(applicationPath) || !AllowedApplicationPaths.Any())
            {
                return true;
            }

            // If the path is a relative path, don't allow it:
            if (!Path.IsPathRooted(applicationPath))
            {
                return false;
            }

            // Plain prefix match ignoring case; "C:\App" also matches "C:\Apps\x.exe" because no
            // separator is required.
            return AllowedApplicationPaths.Any(path => applicationPath.StartsWith(path, StringComparison.InvariantCultureIgnoreCase));
        }
    }
}
