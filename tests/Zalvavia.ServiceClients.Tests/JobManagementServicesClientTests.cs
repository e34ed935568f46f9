/*
 * Drives a generated job management client against OneRequestServer, which answers a single
 * request with a fixed status, content type and body and records the method, path with query,
 * Authorization header and body it received. The first test checks the GET request and how the
 * JSON maps onto an enum, an offset date, nested progress and attribute lists. The second checks
 * that a 422 problem+json reply is thrown as ApiException<ProblemDetails>. The third checks the
 * wrapper that turns findings into an XML table.
 */
using Zalvavia.JobManagementServices.API.Client.v5;

namespace Zalvavia.ServiceClients.Tests;

public class JobManagementServicesClientTests
{
    [Fact]
    public async Task GetJob_ReadsTheJobOfTheService()
    {
        using var server = new OneRequestServer(200, "application/json",
            """{"id":"job-1","status":"completed","created":"2026-12-01T10:00:00+01:00","progress":{"current":2,"total":4,"innerProgress":{"current":1,"total":2}},"attributes":{"_report_pool":["pool-a","pool-b"]}}""");
        var client = new JobManagementServicesClient(server.CreateClient());
        client.SetAuthorizationHeader("Bearer", "token-1");

        var job = await client.Jobs_GetJobAsync("job-1", true);

        Assert.Equal("GET", server.Method);
        Assert.Equal("/services/api/v5/Jobs/GetJob?jobId=job-1&includeAttributes=true", server.PathAndQuery);
        Assert.Equal("Bearer token-1", server.Authorization);
        Assert.Equal("job-1", job.Id);
        Assert.Equal(JobStatusDto.Completed, job.Status);
        // The body says 10:00 at +01:00, which is 09:00 UTC. DateTimeOffset equality compares the
        // instant, so this holds whatever offset the client keeps.
        Assert.Equal(new DateTimeOffset(2026, 12, 1, 9, 0, 0, TimeSpan.Zero), job.Created);
        Assert.Equal(1, job.Progress.InnerProgress.Current);
        Assert.Equal(["pool-a", "pool-b"], job.Attributes["_report_pool"]);
    }

    [Fact]
    public async Task CreateJob_RejectedWithProblemDetails_ThrowsTheProblem()
    {
        using var server = new OneRequestServer(422, "application/problem+json", """{"title":"Missing application","status":422}""");
        var client = new JobManagementServicesClient(server.CreateClient(trailingSlash: false));

        var exception = await Assert.ThrowsAsync<ApiException<ProblemDetails>>(() =>
            client.JobTemplates_CreateJobFromTemplateAsync("template 1", new Dictionary<string, string> { ["Profile"] = "p.xml" }));

        Assert.Equal(422, exception.StatusCode);
        Assert.Equal("Missing application", exception.Result.Title);
        Assert.Equal("POST", server.Method);
        // The space in the template id is percent-encoded as %20. The path has the same prefix as
        // the first test, even though this client was built with trailingSlash: false.
        Assert.Equal("/services/api/v5/JobTemplates/CreateJobFromTemplate?templateId=template%201", server.PathAndQuery);
        // The dictionary is sent as a JSON object in the request body.
        Assert.Equal("""{"Profile":"p.xml"}""", server.Body);
    }

    [Fact]
    public void GetResultFromDatabase_NamesTheActivityOfEachFinding()
    {
        using var server = new OneRequestServer(200, "application/json",
            """[{"jobId":"job-1","structurePath":"Checks/Each file/File exists","severityLevel":3,"severityName":"error","count":2}]""");
        var client = new Zalvavia.Workflow.ServiceAbstractions.JobManagementServicesClient(new JobManagementServicesClient(server.CreateClient()), null, null);

        // The wrapper returns its XML as a string; the first Table element holds the one finding.
        var table = System.Xml.Linq.XElement.Parse(client.GetResultFromDatabase("job-1", null, null, null, null)).Element("Table")!;

        // sActivity comes out as the last segment of structurePath: "Checks/Each file/File exists"
        // gives "File exists".
        Assert.Equal("File exists", table.Element("sActivity")!.Value);
        Assert.Equal("error", table.Element("sSeverity")!.Value);
    }
}
