/*
 * Holds a location's Id and Path as read from the Locations calls.
 */
namespace Zalvavia.StorageServices.API.Client.v5
{
    public class LocationDto
    {
        public string Id { get; set; }
        public string Path { get; set; }
    }
}
