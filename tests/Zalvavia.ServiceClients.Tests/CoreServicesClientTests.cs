/*
 * Checks the generated CoreServices client against a OneRequestServer. The tests cover the URL
 * built for each call under /services/api/v8 and how query values are written: collections
 * repeated per item, enums in lower case, "*" escaped as %2A, and unset parameters left out. They
 * also cover how JSON answers are read into DTOs and how a dictionary is written as the body.
 */
using Zalvavia.CoreServices.API.Client.v8;

namespace Zalvavia.ServiceClients.Tests;

public class CoreServicesClientTests
{
    [Fact]
    public async Task GetUser_ReadsTheUserOfTheService()
    {
        using var server = new OneRequestServer(200, "application/json",
            """{"id":5,"name":"anna","email":"anna@example.org","groups":[{"id":2,"name":"Reviewers"}],"functionKeys":[{"moduleCode":"JM","functionCode":"RUN"}]}""");
        var client = new CoreServicesClient(server.CreateClient());

        var user = await client.Users_GetAsync(5);

        Assert.Equal("/services/api/v8/Users/Get?id=5", server.PathAndQuery);
        Assert.Equal("anna", user.Name);
        Assert.Equal("Reviewers", Assert.Single(user.Groups).Name);
        Assert.Equal("RUN", Assert.Single(user.FunctionKeys).FunctionCode);
    }

    [Fact]
    public async Task GetAllUsers_WritesCollectionsEnumsAndLeavesOutNulls()
    {
        using var server = new OneRequestServer(200, "application/json", "[]");
        var client = new CoreServicesClient(server.CreateClient());

        // Only name, groupIds and mode are given. As the expected URL shows, the other parameters
        // are left out of the query.
        var users = await client.Users_GetAllAsync("an*", groupIds: [1, 2], mode: UsmSearchModeDto.Filter);

        Assert.Empty(users);
        Assert.Equal("/services/api/v8/Users/GetAll?name=an%2A&groupIds=1&groupIds=2&mode=filter", server.PathAndQuery);
    }

    [Fact]
    public async Task PutUserSettings_SendsTheSettingsAsBodyWithTheirKeys()
    {
        // A 204 with an empty body: the call must complete without reading a result.
        using var server = new OneRequestServer(204, "application/json", "");
        var client = new CoreServicesClient(server.CreateClient());

        await client.UserSettings_PutAsync("eValidator", new Dictionary<string, string> { ["LastProfile"] = "eCTD 4.0" }, 7);

        // Although the method is named Put, it goes out as POST, with application and userId in
        // the query and the dictionary as the JSON body.
        Assert.Equal("POST", server.Method);
        Assert.Equal("/services/api/v8/UserSettings/Put?application=eValidator&userId=7", server.PathAndQuery);
        Assert.Equal("""{"LastProfile":"eCTD 4.0"}""", server.Body);
    }
}
