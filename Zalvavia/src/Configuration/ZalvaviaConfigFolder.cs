using System;

namespace Zalvavia.Configuration
{
    /// <summary>
    /// Static class that provides the configuration folder. The folder may be overriden by setting the environment variable "ZALVAVIA_CONFIG".
    /// </summary>
    public static class ZalvaviaConfigFolder
    {
        public const string EnvironmentVariableName = "ZALVAVIA_CONFIG";

        /// <summary>
        /// Read once, on first use, so later changes to the variable have no effect. DefaultPath is
        /// also evaluated only at that point.
        /// </summary>
        private static readonly Lazy<string> _pathLazy = new Lazy<string>(() => Environment.GetEnvironmentVariable(EnvironmentVariableName) ?? DefaultPath);

        /// <summary>
        /// Property to directly retrieve the configuration folder path or the environment variable override.
        /// </summary>
        public static string Path => _pathLazy.Value;

        /// <summary>
        /// The container check runs when the static fields are set up. The field is writable and is
        /// read only before first use of Path.
        /// </summary>
        public static string DefaultPath = ZalvaviaEnvironment.IsContainer ? "/config" : System.IO.Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Zalvavia Life Sciences");
    }
}
