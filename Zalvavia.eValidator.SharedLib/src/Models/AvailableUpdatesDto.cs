/*
 * Result of an update lookup: the software and configuration updates found, further configuration
 * options and whether they can be exchanged.
 */
namespace Zalvavia.eValidator.SharedLib.Models
{
    public class AvailableUpdatesDto
    {
        public AvailableUpdateDto? SoftwareUpdate { get; set; }
        public AvailableUpdateDto? ConfigurationUpdate { get; set; }
        public List<AvailableUpdateDto> OtherAvailableConfigurationUpdates { get; set; }
        public bool? UpdatesAreExchangeable { get; set; }
    }
}
