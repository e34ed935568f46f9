/*
 * Tests the v6 service client against a local server built with a fixed status, content type and
 * body. Each test checks the request the client sent, then how the client turns the reply into a
 * result or an exception. Every test gets its own server and hands the client an HttpClient
 * created from it.
 */
using System.Net;
using Zalvavia.SubmissionValidationServices.API.Client.v6;

namespace Zalvavia.ServiceClients.Tests;

public class SubmissionValidationServicesClientTests
{
    [Fact]
    public void GetNodeSettings_ReadsTheCustomFormValuesOfTheNode()
    {
        using var server = new OneRequestServer(200, "application/json", """{"controlDictionary":{"country":["DE"],"procedures":["a","b"]}}""");
        var client = new SubmissionValidationServicesClient(server.CreateClient());

        var node = client.Sessions_GetNodeSettings("session 1", "form-1");

        // The session id "session 1" arrives as session%201, so the client escapes query values.
        // Method and path are compared as one tuple, so a failure shows both.
        Assert.Equal(("GET", "/services/api/v6/Sessions/GetNodeSettings?id=session%201&nodeId=form-1"), (server.Method, server.PathAndQuery));
        Assert.Equal(["DE"], node.ControlDictionary["country"]);
        Assert.Equal(["a", "b"], node.ControlDictionary["procedures"]);
    }

    [Fact]
    public void GetNodeSettings_UnknownSession_ThrowsWithStatusAndBody()
    {
        using var server = new OneRequestServer(404, "text/plain", "no such session");
        var client = new SubmissionValidationServicesClient(server.CreateClient());

        // A 404 reply surfaces as HttpRequestException carrying the status code, with the reply
        // body's text included in its message.
        var exception = Assert.Throws<HttpRequestException>(() => client.Sessions_GetNodeSettings("missing", "form-1"));

        Assert.Equal(HttpStatusCode.NotFound, exception.StatusCode);
        Assert.Contains("no such session", exception.Message);
    }
}
