using System;

namespace Zalvavia.Configuration
{
    /// <summary>
    /// Helper class to detect on which environment the process runs.
    /// Currently supports only container detection but this could be extended.
    /// </summary>
    public static class ZalvaviaEnvironment
    {
        /// <summary>
        /// The variable only has to be set; its value is never checked.
        /// </summary>
        private static Lazy<bool> _isContainerLazy = new Lazy<bool>(() => Environment.GetEnvironmentVariable("DOTNET_RUNNING_IN_CONTAINER") != null);

        /// <summary>
        /// Detects if the process runs inside a public Docker container.
        /// Expanded to other environments only later when necessary.
        /// </summary>
        public static bool IsContainer => _isContainerLazy.Value;
    }    
}
