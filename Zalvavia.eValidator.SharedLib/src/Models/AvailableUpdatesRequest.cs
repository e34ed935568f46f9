/*
 * Optional description of the current installation, sent when asking which updates are available.
 */
namespace Zalvavia.eValidator.SharedLib.Models
{
    public class AvailableUpdatesRequest
    {
        public string? SoftwareVersion { get; set; }
        public string? ConfigurationVersion { get; set; }
        public string? RequestedVersion { get; set; }
        public string? SetupVariant { get; set; }
        public string? LicenseType { get; set; }
    }
}
