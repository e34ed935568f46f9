// Stand-in for the suite's back-end services and the docuBridge document-management server, which
// can't be had: CoreServices (v8, system v1, authentication v1), JobManagementServices v5,
// StorageServices v5, SubmissionRepository v7, SubmissionValidationServices v6, and docuBridge's
// ExplorerService (Explore, ExploreAdmin), InfoBroker and SubmissionService (import, views). One web server on the address given with
// --urls (e.g. http://127.0.0.1:5123), keeping what is written in memory and files in a temporary
// folder, answering only the routes that the product's clients call. Its data (users, templates, pools
// ...) comes from the JSON file named with --data (see example-data.json) or is put in by the caller.
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;

namespace Zalvavia.StandIn.Services;

/// <summary>
/// The web server with the state of each service. Every route but the password login needs a
/// credential (Authorization header "Scheme token" or the "zalvavia_user" cookie) that
/// CoreServices accepts; a request without one gets 401.
/// </summary>
public sealed class StandInServer : IAsyncDisposable
{
    public const string UserIdItem = "standin.userId";
    public const string TokenItem = "standin.token";

    public CoreServicesStandIn Core { get; } = new();
    public JobManagementStandIn JobManagement { get; }
    public StorageStandIn Storage { get; } = new();
    public SubmissionStandIn Submissions { get; } = new();
    public DocuBridgeStandIn DocuBridge { get; } = new();
    public SubmissionImportStandIn SubmissionImport { get; }
    public SubmissionViewStandIn SubmissionViews { get; }
    public WebApplication App { get; }

    public StandInServer(string[] args)
    {
        JobManagement = new JobManagementStandIn(Core);
        SubmissionViews = new SubmissionViewStandIn(DocuBridge);
        SubmissionImport = new SubmissionImportStandIn(DocuBridge, JobManagement, SubmissionViews);
        var builder = WebApplication.CreateSlimBuilder(args);
        builder.Logging.SetMinimumLevel(LogLevel.Warning);
        if (builder.Configuration["data"] is { } data)
            Load(data);
        App = builder.Build();
        App.Use(Authenticate);
        Core.Map(App);
        JobManagement.Map(App);
        Storage.Map(App);
        Submissions.Map(App);
        DocuBridge.Map(App);
        SubmissionImport.Map(App);
        SubmissionViews.Map(App);
    }

    public async ValueTask DisposeAsync()
    {
        await App.DisposeAsync();
        DocuBridge.Dispose();
    }

    /// <summary>
    /// Reads the data file into the services' properties: its top-level names are those of this
    /// class ("core", "jobManagement" ...), below them those of each service's properties. With
    /// Json.NET, as the answers are written, so that untyped values (a dictionary entry's key and
    /// value) are plain values.
    /// </summary>
    private void Load(string file) => JsonConvert.PopulateObject(File.ReadAllText(file), this);

    private async Task Authenticate(HttpContext context, RequestDelegate next)
    {
        if (!context.Request.Path.Value!.EndsWith("/BasicAuth/Login", StringComparison.OrdinalIgnoreCase))
        {
            var header = context.Request.Headers.Authorization.ToString();
            var token = header.Contains(' ') ? header[(header.IndexOf(' ') + 1)..] : context.Request.Cookies["zalvavia_user"];
            var (accepted, userId) = Core.Authenticate(token);
            if (!accepted)
            {
                context.Response.StatusCode = StatusCodes.Status401Unauthorized;
                return;
            }
            context.Items[UserIdItem] = userId;
            context.Items[TokenItem] = token;
        }
        await next(context);
    }
}
