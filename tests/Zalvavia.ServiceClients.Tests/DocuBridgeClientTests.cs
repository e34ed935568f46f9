/*
 * Checks several generated service clients against a OneRequestServer: Explore, ExploreAdmin, the
 * submission service client and the v7 submission repository client. The tests cover how each
 * client builds its request (method, path and JSON body). They also cover how it reads answers:
 * polymorphic items chosen by a discriminator field, a 204 read as no item, and error statuses
 * raised as ApiException carrying status and body. Both the synchronous and the task-based calls
 * are tested.
 */
using Zalvavia.docuBridge.ExplorerService.API.Client.Legacy.v1;
using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;
using Zalvavia.docuBridge.SubmissionService.API.Client.Legacy.v1;
using Zalvavia.SubmissionRepository.API.Client.v7;

namespace Zalvavia.ServiceClients.Tests;

public class DocuBridgeClientTests
{
    [Fact]
    public void ExploreGet_PostsTheIdsAndReadsTheConcreteItemType()
    {
        // The discriminator value FolderDTO selects the concrete type, so Get must return a
        // FolderDTO with ContainerId and Generation filled from the JSON.
        using var server = new OneRequestServer(200, "application/json",
            """[{"discriminator":"FolderDTO","Id":"F1","ContainerId":"C1","Generation":3}]""");
        IExplore client = new ExploreClient(server.CreateClient());

        var folder = Assert.IsType<FolderDTO>(Assert.Single(client.Get("F1")));

        Assert.Equal("POST", server.Method);
        Assert.Equal("/services/Explore/Get", server.PathAndQuery);
        // The ids are sent as a JSON object under "ids", not in the query.
        Assert.Equal("""{"ids":["F1"]}""", server.Body);
        Assert.Equal("C1", folder.ContainerId);
        Assert.Equal(3, folder.Generation);
    }

    [Fact]
    public void ExploreUpdate_SendsAttributeActionsWithTheirDiscriminator()
    {
        using var server = new OneRequestServer(204, "application/json", "");
        // This base address has no trailing slash, yet the expected path still keeps the /services
        // segment.
        IExplore client = new ExploreClient(server.CreateClient(trailingSlash: false));

        // The action is typed as the base PropertyUpdateActionDTO, so the serializer must write
        // the derived type's discriminator.
        client.Update(new[] { new PropertyUpdateDTO { Ids = new[] { "D1" }, Actions = new PropertyUpdateActionDTO[] { new SetAttributeActionDTO { Key = "1DS", Value = new object[] { "Text" } } } } });

        Assert.Equal("/services/Explore/UpdateSelective", server.PathAndQuery);
        Assert.Contains("\"discriminator\":\"SetAttributeActionDTO\"", server.Body);
        Assert.Contains("\"Key\":\"1DS\"", server.Body);
    }

    [Fact]
    public void ExploreAdmin_AnErrorStatusThrowsWithStatusAndBody()
    {
        using var server = new OneRequestServer(500, "text/plain", "dictionary store down");
        IExploreAdmin client = new ExploreAdminClient(server.CreateClient());

        // Assert.Throws requires the exact exception type, so the synchronous call must throw
        // ApiException itself and not a wrapper.
        var ex = Assert.Throws<Zalvavia.docuBridge.ApiException>(() => client.GetDictionary("XAF"));

        Assert.Equal(500, ex.StatusCode);
        Assert.Contains("dictionary store down", ex.Message);
        // Only the key was passed; the body shows the other two values the call sends:
        // forceDatabaseAsSource false and useCache true.
        Assert.Equal("""{"key":"XAF","forceDatabaseAsSource":false,"useCache":true}""", server.Body);
    }

    [Fact]
    public async Task ExploreDeleteAsync_AnErrorStatusFaultsWithTheApiException()
    {
        using var server = new OneRequestServer(500, "text/plain", "store down");
        var client = new ExploreClient(server.CreateClient());

        // ThrowsAsync awaits the returned task, so the ApiException must arrive as the task's
        // fault.
        var ex = await Assert.ThrowsAsync<Zalvavia.docuBridge.ApiException>(() => client.DeleteAsync(new[] { "D1" }, false));

        Assert.Equal(500, ex.StatusCode);
    }

    [Fact]
    public void SubmissionGetItem_NoContentMeansNoItem()
    {
        using var server = new OneRequestServer(204, "application/json", "");
        var client = new SubmissionServiceClient(server.CreateClient());

        // A 204 with an empty body must yield null rather than a read error. The path has no
        // query, so the arguments 4 and "N9" are not sent in the URL.
        Assert.Null(client.GetItem(4, "N9"));
        Assert.Equal("/services/Submission/GetItem", server.PathAndQuery);
    }

    [Fact]
    public async Task SubmissionGetItemAsync_NoContentMeansNoItemToo()
    {
        using var server = new OneRequestServer(204, "application/json", "");
        var client = new SubmissionServiceClient(server.CreateClient());

        // The same rule holds for the task-based call.
        Assert.Null(await client.GetItemAsync(4, "N9"));
    }

    [Fact]
    public async Task RepositorySequences_ReadsTheActionStatesOfEachSequence()
    {
        // actionStates maps an action name to a state. The assertion reads the key "IMPORT" as
        // ActionTypes.Import and the value "errors" as ActionStateDto.Errors.
        using var server = new OneRequestServer(200, "application/json",
            """{"sequences":[{"folder":"0001","parentLocation":"grp","isMaster":true,"actionsSummary":{"actionStates":{"IMPORT":"errors"}}}]}""");
        ISubmissionRepositoryClient client = new SubmissionRepositoryClient(server.CreateClient());

        var result = await client.Application_GetSequencesAsync("A1");

        Assert.Equal("GET", server.Method);
        Assert.Equal("/services/api/v7/Application/GetSequences?applicationId=A1", server.PathAndQuery);
        var sequence = Assert.Single(result.Sequences);
        Assert.True(sequence.IsMaster);
        Assert.Equal(ActionStateDto.Errors, sequence.ActionsSummary.ActionStates[ActionTypes.Import]);
    }

    [Fact]
    public async Task RepositorySearch_SendsTheRequestAsBody()
    {
        using var server = new OneRequestServer(200, "application/json", """{"applications":[{"id":"A7"}]}""");
        ISubmissionRepositoryClient client = new SubmissionRepositoryClient(server.CreateClient());

        // Only ApplicationFolder is set, and the body holds just that property in camel case, so
        // unset properties are left out.
        var result = await client.Application_GetAsync(new ApplicationSearchRequestDto { ApplicationFolder = "app1" });

        Assert.Equal("POST", server.Method);
        Assert.Equal("/services/api/v7/Application/Get", server.PathAndQuery);
        Assert.Equal("""{"applicationFolder":"app1"}""", server.Body);
        Assert.Equal("A7", Assert.Single(result.Applications).Id);
    }
}
