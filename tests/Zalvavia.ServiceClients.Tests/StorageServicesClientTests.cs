/*
 * Checks the generated StorageServices v5 client against a OneRequestServer. The tests cover query
 * building, with booleans in lower case and a path value whose slash is escaped as %2F. They also
 * cover reading a list of locations, handing a download back as a stream with its status, and
 * turning a 404 into an ApiException that carries the status and the raw response text.
 */
using Zalvavia.StorageServices.API.Client.v5;

namespace Zalvavia.ServiceClients.Tests;

public class StorageServicesClientTests
{
    [Fact]
    public async Task GetAllLocations_ReadsTheLocationsOfTheService()
    {
        using var server = new OneRequestServer(200, "application/json", """[{"id":"loc1","path":"/data/submissions"}]""");
        var client = new StorageServicesClient(server.CreateClient());

        var locations = await client.Locations_GetAllAsync(true, true);

        Assert.Equal("/services/api/v5/Locations/GetAll?includeMisconfigured=true&includeNonPermitted=true", server.PathAndQuery);
        var location = Assert.Single(locations);
        Assert.Equal(("loc1", "/data/submissions"), (location.Id, location.Path));
    }

    [Fact]
    public async Task Download_HandsOverTheFileStream()
    {
        using var server = new OneRequestServer(200, "application/octet-stream", "file content");
        var client = new StorageServicesClient(server.CreateClient());

        // The result is disposable and is kept open by using until its Stream has been read below.
        using var file = await client.Content_DownloadAsync("loc1", "a/b.txt");

        Assert.Equal(200, file.StatusCode);
        Assert.Equal("file content", await new StreamReader(file.Stream).ReadToEndAsync());
        Assert.Equal("/services/api/v5/Content/Download?locationId=loc1&path=a%2Fb.txt", server.PathAndQuery);
    }

    [Fact]
    public async Task GetLocation_NotFound_ThrowsWithStatusAndBody()
    {
        using var server = new OneRequestServer(404, "text/plain", "no such location");
        var client = new StorageServicesClient(server.CreateClient());

        var exception = await Assert.ThrowsAsync<ApiException>(() => client.Locations_GetAsync("missing"));

        Assert.Equal(404, exception.StatusCode);
        // Response is compared with the exact text the server sent.
        Assert.Equal("no such location", exception.Response);
    }
}
