/*
 * Names fixed locations inside the configuration folder as relative paths, built with Path.Combine
 * so they use the platform's separator.
 */
using System.IO;

namespace Zalvavia.Configuration
{
    // Contains paths within the Zalvavia configuration folder
    public static class ZalvaviaConfigPath
    {
        public const string SysUpdate = "_sysupd";
        public const string Overlay = "_overlay";

        public static readonly string CurrentConfig = Path.Combine("Foundation", "CurrentConfig");
        public static readonly string Database = Path.Combine("Foundation", "DB");
        public static readonly string CoreServices = Path.Combine("Foundation", "CoreServices");
        public static readonly string Schemas = Path.Combine("Foundation", "Schemas");
        public static readonly string ModuleInformation = Path.Combine("Foundation", "Modules");
        public static readonly string LicenseFile = Path.Combine("Foundation", "license.lic");
        /// <summary>
        /// Lies inside the CurrentConfig folder, so it is that folder's path plus the file name.
        /// </summary>
        public static readonly string SharedAppSettings = Path.Combine("Foundation", "CurrentConfig", "appsettings.shared.json");
    }
}
