using System.IO;
using Microsoft.Extensions.Configuration;
using Zalvavia.Configuration;

namespace Zalvavia.Workflow.Common.Extensions
{
    public static class ConfigurationBuilderExtensions
    {
        /// <summary>
        /// Adds the installation's shared settings file (Foundation/CurrentConfig/appsettings.shared.json
        /// below the configuration folder); it is optional and reloaded when changed.
        /// </summary>
        public static IConfigurationBuilder AddSharedAppSettings(this IConfigurationBuilder builder)
            => builder.AddJsonFile(Path.Combine(ZalvaviaConfigFolder.Path, ZalvaviaConfigPath.SharedAppSettings), true, true);
    }
}
