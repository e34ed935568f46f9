/*
 * Tests the HTTP clients registered with AddZalvaviaHttpClient against the shared listener of
 * TestServices. Each test sets canned status and body pairs for a path, builds a provider for a
 * host name, calls a generated client and then inspects the last request recorded for that path:
 * its path and query, and its Authorization header read back as an internal token. The cases cover
 * the system token, a client acting as a user, a caller's own token, a retried 503, per-host
 * service URLs and a service with several hosts.
 */
using System.Security.Claims;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Options;
using Zalvavia.Api.Extensions;
using Zalvavia.Api.Hosting;
using Zalvavia.Api.Security;
using Zalvavia.CoreServices.API.Client.v8;
using Zalvavia.JobManagementServices.API.Client.v5;
using static Zalvavia.Api.Tests.TestServices;

namespace Zalvavia.Api.Tests;

/// <summary>
/// Clients registered with AddZalvaviaHttpClient find their service through servicehosts.xml and
/// call it with the internal tokens. One class, so the tests take turns on the shared listener.
/// </summary>
public class ServiceClientTests
{
    private const string JobJson = """{"id":"job-1","status":"executing","templateName":"eCTD validation"}""";

    /// <summary>
    /// Cuts the nine characters of "Zalvavia " off the header and validates the remaining token
    /// with the test token options, giving the principal whose claims the tests assert.
    /// </summary>
    private static Task<ClaimsPrincipal> Validate(string authorization) =>
        new InternalAccessTokenValidator(Options.Create(TokenOptions())).ValidateAsync(authorization["Zalvavia ".Length..]);

    [Fact]
    public async Task JobManagementClient_FromDi_GetsTheJobWithTheSystemToken()
    {
        Services.Answer("/api/v5/Jobs/GetJob", (200, JobJson));
        using var provider = Build(null, services => services.AddZalvaviaHttpClient<IJobManagementServicesClient, JobManagementServicesClient>("JobManagementServices"));

        var job = await provider.GetRequiredService<IJobManagementServicesClient>().Jobs_GetJobAsync("job-1", true);

        Assert.Equal("job-1", job.Id);
        Assert.Equal(JobStatusDto.Executing, job.Status);
        var request = Services.Last("/api/v5/Jobs/GetJob");
        // The second argument, true, appears as includeAttributes=true after the job id.
        Assert.Equal("/api/v5/Jobs/GetJob?jobId=job-1&includeAttributes=true", request.PathAndQuery);
        var principal = await Validate(request.Authorization);
        Assert.True(principal.IsSystem());
        Assert.Equal("SYSTEM", principal.Name());
    }

    [Fact]
    public async Task SystemClientFactory_CallsCoreServicesAsTheUser()
    {
        // The token for user 7 is later expected to carry group ids 3 and 4, taken from the values
        // "3:QA" and "4:RA".
        Services.Answer("/api/system/v1/Session/GetClaims", (200, """[{"type":"userId","value":"7"},{"type":"userName","value":"anna"},{"type":"group","value":"3:QA"},{"type":"group","value":"4:RA"}]"""));
        Services.Answer("/api/v8/Users/Get", (200, """{"id":7,"name":"anna"}"""));
        using var provider = Build(null, services => services.AddZalvaviaHttpClient<ICoreServicesClient, CoreServicesClient>("CoreServices"));

        var user = await provider.GetRequiredService<ISystemClientFactory<ICoreServicesClient>>().Create(7).Users_GetAsync(7);

        Assert.Equal("anna", user.Name);
        // Creating the client for user 7 first fetches that user's claims with a system token,
        // then calls Users/Get with a token carrying id 7, name anna and both groups.
        var claimsRequest = Services.Last("/api/system/v1/Session/GetClaims");
        Assert.Equal("/api/system/v1/Session/GetClaims?userId=7", claimsRequest.PathAndQuery);
        Assert.True((await Validate(claimsRequest.Authorization)).IsSystem());
        var principal = await Validate(Services.Last("/api/v8/Users/Get").Authorization);
        Assert.Equal(7, principal.Id());
        Assert.Equal("anna", principal.Name());
        Assert.Equal([3, 4], principal.GroupIds());
    }

    [Fact]
    public async Task TokenHandler_KeepsTheCallersOwnToken()
    {
        Services.Answer("/api/v5/Jobs/GetJob", (200, JobJson));
        using var provider = Build(null, services => services.AddZalvaviaHttpClient<IJobManagementServicesClient, JobManagementServicesClient>("JobManagementServices"));
        var client = (JobManagementServicesClient)provider.GetRequiredService<IJobManagementServicesClient>();
        client.SetAuthorizationHeader("Zalvavia", "user-token");

        await client.Jobs_GetJobAsync("job-1");

        // The header the caller set reaches the service unchanged instead of being replaced with a
        // system token.
        Assert.Equal("Zalvavia user-token", Services.Last("/api/v5/Jobs/GetJob").Authorization);
    }

    [Fact]
    public async Task RetryHandler_RetriesAHandledStatus()
    {
        Services.Answer("/api/v5/Jobs/GetJobAttributes", (503, ""), (200, """{"owner":["anna"]}"""));
        using var provider = Build(null, services => services.AddZalvaviaHttpClient<IJobManagementServicesClient, JobManagementServicesClient>("JobManagementServices"));
        // Counted before the call because the listener is shared, so earlier requests to this path
        // may already be logged; the call must add two, the 503 and the retried 200.
        var before = Services.Requests.Count(r => r.PathAndQuery.StartsWith("/api/v5/Jobs/GetJobAttributes"));

        var attributes = await provider.GetRequiredService<IJobManagementServicesClient>().Jobs_GetJobAttributesAsync("job-1");

        Assert.Equal(["anna"], attributes["owner"]);
        Assert.Equal(before + 2, Services.Requests.Count(r => r.PathAndQuery.StartsWith("/api/v5/Jobs/GetJobAttributes")));
    }

    /// <summary>
    /// {0} in the expected value becomes the listener's port, several URLs are joined with "|", and
    /// an empty value means that host has no URL for the service.
    /// </summary>
    [Theory]
    [InlineData(AppMachine, "CoreServices", "http://127.0.0.1:{0}/")]
    [InlineData(AppMachine, "StorageServices", "http://localhost:9001/|https://other-host:9444/")]
    [InlineData("elsewhere", "StorageServices", "https://127.0.0.1:9443/|https://other-host:9444/")]
    [InlineData("elsewhere", "SubmissionRepositoryService", "")]
    public void ServiceUrls_FollowTheHostTheProgramRunsOn(string hostName, string service, string expected)
    {
        using var provider = Build(hostName, _ => { });

        var urls = provider.GetRequiredService<IOptions<ServiceUrls>>().Value.Get(service);

        Assert.Equal(string.Format(expected, Services.Port), string.Join("|", urls));
    }

    [Fact]
    public void AddZalvaviaHttpClient_ServiceOnSeveralHosts_IsRefused()
    {
        using var provider = Build(AppMachine, services => services.AddZalvaviaHttpClient<IJobManagementServicesClient, JobManagementServicesClient>("StorageServices"));

        // On AppMachine StorageServices has two URLs, as the theory above shows, and the refusal
        // comes when the client is resolved, as a KeyNotFoundException.
        Assert.Throws<KeyNotFoundException>(() => provider.GetRequiredService<IJobManagementServicesClient>());
    }
}
