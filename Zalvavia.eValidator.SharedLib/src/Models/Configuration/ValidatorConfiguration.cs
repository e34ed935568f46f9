/*
 * Loads a .config file through ConfigurationManager and reads a '|'-separated list of allowed
 * application path prefixes. IsApplicationPathAllowed allows every path when the path is empty or
 * the list is empty, rejects relative paths, and otherwise requires the normalized full path to
 * equal one of the prefixes or lie under it, ignoring case.
 */
using System.Configuration;
using Path = System.IO.Path;

namespace Zalvavia.eValidator.SharedLib.Models.Configuration
{
    public class ValidatorConfiguration : IValidatorConfiguration
    {
        public IEnumerable<string> AllowedApplicationPaths { get; }

        public ValidatorConfiguration(string configurationFile, ConfigurationUserLevel userLevel)
        {
            var fileMap = new ExeConfigurationFileMap { ExeConfigFilename = configurationFile };
            var configure = ConfigurationManager.OpenMappedExeConfiguration(fileMap, userLevel);
            var appSettings = configure.AppSettings.Settings;

            // Empty entries are dropped: "C:\Tools|D:\Apps|" gives "C:\Tools" and "D:\Apps".
            AllowedApplicationPaths = ReadListSetting(appSettings, "allowed_application_paths", ["|"]);
        }

        private IEnumerable<string> ReadListSetting(KeyValueConfigurationCollection appSettings, string settingName, string[] separators)
        {
            // The key must match exactly, including case; a missing key gives an empty list, and
            // an empty list allows every path.
            if (!appSettings.AllKeys.Any(key => key.Equals(settingName)))
            {
                return [];
            }

            return appSettings[settingName].Value.Split(separators, StringSplitOptions.RemoveEmptyEntries);
        }

        public bool IsApplicationPathAllowed(string applicationPath)
        {
            if (string.IsNullOrEmpty(applicationPath) || !AllowedApplicationPaths.Any())
            {
                return true;
            }

            // If the path is a relative path, don't allow it:
            if (!Path.IsPathRooted(applicationPath))
            {
                return false;
            }

            // Prefix match ignoring case on the normalized path; the prefix must end at a separator,
            // so "C:\App" does not match "C:\Apps\x.exe".
            var fullPath = Path.GetFullPath(applicationPath);
            // Any single matching prefix is enough.
            return AllowedApplicationPaths.Any(path => IsUnderPrefix(fullPath, path));
        }

        private static bool IsUnderPrefix(string fullPath, string prefix)
        {
            // Trailing separators are trimmed so "C:\Tools\" and "C:\Tools" match alike:
            // "C:\Tools\a.exe" starts with "C:\Tools" plus '\' and is allowed. A relative prefix
            // is resolved against the current directory.
            var normalizedPrefix = Path.GetFullPath(prefix).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar);
            return fullPath.Equals(normalizedPrefix, StringComparison.InvariantCultureIgnoreCase)
                || fullPath.StartsWith(normalizedPrefix + Path.DirectorySeparatorChar, StringComparison.InvariantCultureIgnoreCase);
        }
    }
}
