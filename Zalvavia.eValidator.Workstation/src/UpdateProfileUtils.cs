using System.Net.Http;
using System.Net.Http.Json;
using Zalvavia.eValidator.SharedLib.Models;
using Zalvavia.Workflow.Engine;

namespace Zalvavia.eValidator.Workstation
{
    /// <summary>
    /// Update check and configuration update helpers of the main presenter.
    /// </summary>
    public static class UpdateProfileUtils
    {
        /// <summary>
        /// Asks the version check service (application setting CheckversionService) which software
        /// and configuration updates exist for this installation and licence type.
        /// </summary>
        public static async Task<AvailableUpdatesDto> CheckForUpdates(IEngineContainer engine, string licenseType)
        {
            using var client = new HttpClient();
            var request = new AvailableUpdatesRequest
            {
                SoftwareVersion = engine.Configuration.SystemVersionRaw,
                ConfigurationVersion = engine.Configuration.ConfigPackageVersion,
                LicenseType = licenseType,
            };
            var response = await client.PostAsJsonAsync(Properties.Settings.Default.eValidatorWorkstation_cc_zalvavia_www_CheckversionService, request);
            response.EnsureSuccessStatusCode();
            return await response.Content.ReadFromJsonAsync<AvailableUpdatesDto>();
        }

        /// <summary>
        /// The configuration update profile runs on the configuration folder it updates.
        /// </summary>
        public static string GetApplicationPath(IEngineContainer engine) => engine.Configuration.ConfigPath;
    }
}
