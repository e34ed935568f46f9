/*
 * Adds the shared app-settings JSON file from the common config folder to app configuration as
 * optional and reloaded on change, so a missing file is not an error.
 */
using System.IO;
using Zalvavia.Configuration;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.Hosting;

namespace Zalvavia.Api.Extensions;

public static class HostBuilderExtensions
{
    public static IHostBuilder AddSharedAppSettings(this IHostBuilder hostBuilder)
    {
        return hostBuilder.ConfigureAppConfiguration(builder =>
        {
            var path = Path.Combine(ZalvaviaConfigFolder.Path, ZalvaviaConfigPath.SharedAppSettings);
            builder.AddJsonFile(path, true, true);
        });
    }
}
