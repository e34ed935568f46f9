/*
 * Each public method maps to one fixed HTTP method and relative path and funnels into the generic
 * SendAsync. SendAsync serializes an optional request body as JSON, sends it, fails on any
 * non-success status, and then reads the answer as raw text or JSON. CreateLocalClient builds an
 * HttpClient whose handler opens a pipe or socket for each new connection instead of TCP, so the
 * host in the base address only labels the requests. String path segments and query values are
 * escaped with Uri.EscapeDataString.
 */
using System.IO.Pipes;
using System.Net.Http;
using System.Net.Http.Json;
using System.Net.Sockets;
using System.Text.Json;
using Zalvavia.Workflow.Engine.API.v1.Models;

namespace Zalvavia.Workflow.Engine.API.Client.v1;

/// <summary>
/// Calls the local web API of another engine instance over the named pipe (Windows) or unix
/// socket (others) that ApiHostFactory opens for its listener id. A failed call throws
/// HttpRequestException.
/// </summary>
public class WorkflowEngineClient(HttpClient httpClient) : IWorkflowEngineClient
{
    /// <summary>
    /// Web defaults write camelCase property names and read names case-insensitively; the same
    /// options serve request bodies and answers.
    /// </summary>
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    public static WorkflowEngineClient CreateLocalClient(string listenerId)
    {
        var handler = new SocketsHttpHandler
        {
            ConnectCallback = async (_, cancellationToken) =>
            {
                if (OperatingSystem.IsWindows())
                {
                    // Server "." is the local machine. The pipe name is the host's pattern filled
                    // with listenerId, and ConnectAsync waits for the pipe until cancellationToken
                    // fires.
                    var pipe = new NamedPipeClientStream(".", string.Format(ApiHostFactory.PipeNamePattern, listenerId), PipeDirection.InOut, PipeOptions.Asynchronous);
                    await pipe.ConnectAsync(cancellationToken);
                    return pipe;
                }

                var socket = new Socket(AddressFamily.Unix, SocketType.Stream, ProtocolType.Unspecified);
                // The socket file is listenerId under the base path the host binds, so both sides
                // depend on ApiHostFactory._unixSocketBasePath.
                await socket.ConnectAsync(new UnixDomainSocketEndPoint(Path.Combine(ApiHostFactory._unixSocketBasePath, listenerId)), cancellationToken);
                // ownsSocket true makes disposing the stream close the socket when the handler
                // drops the connection.
                return new NetworkStream(socket, true);
            }
        };
        return new WorkflowEngineClient(new HttpClient(handler) { BaseAddress = new Uri("http://localhost/api/v1/") });
    }

    public Task<string> WorkflowEngine_GetEngineStatusAsync() => SendAsync<string>(HttpMethod.Get, "workflow-engine/status");
    public Task WorkflowEngine_LogAsync(LogRequest request) => SendAsync(HttpMethod.Post, "workflow-engine/log", request);
    public Task<string> WorkflowEngine_SendSignalAsync(string signal) => SendAsync<string>(HttpMethod.Get, $"workflow-engine/signal?signal={Uri.EscapeDataString(signal)}");
    public Task<string> WorkflowEngine_GetXmlReportAsync(string reportName) => SendAsync<string>(HttpMethod.Get, $"workflow-engine/report?reportName={Uri.EscapeDataString(reportName)}");
    /// <summary>
    /// A bool interpolates as True or False, so keepReports true sends
    /// "workflow-engine/abort?keepReports=True".
    /// </summary>
    public Task WorkflowEngine_AbortAsync(bool keepReports) => SendAsync(HttpMethod.Put, $"workflow-engine/abort?keepReports={keepReports}");
    public Task<string> WorkflowEngine_GetAsync(GetVariableRequest request) => SendAsync<string>(HttpMethod.Post, "workflow-engine/variables", request);
    public Task WorkflowEngine_SetAsync(SetVariableRequest request) => SendAsync(HttpMethod.Put, "workflow-engine/variables", request);
    public Task WorkflowEngine_SetActionParamAsync(SetActionParamRequest request) => SendAsync(HttpMethod.Post, "workflow-engine/action", request);
    public Task WorkflowEngine_ResetAsync(ResetRequest request) => SendAsync(HttpMethod.Post, "workflow-engine/reset", request);
    public Task WorkflowEngine_RunAllAsync() => SendAsync(HttpMethod.Post, "workflow-engine/run-all");
    public Task WorkflowEngine_RunItemAsync(string itemGuid) => SendAsync(HttpMethod.Post, $"workflow-engine/items/{Uri.EscapeDataString(itemGuid)}/run");
    public Task WorkflowEngine_RunFromItemAsync(string itemGuid) => SendAsync(HttpMethod.Post, $"workflow-engine/items/{Uri.EscapeDataString(itemGuid)}/run-from");
    public Task WorkflowEngine_RunModuleAsync(RunModuleRequest request) => SendAsync(HttpMethod.Post, "workflow-engine/modules/run", request);
    public Task WorkflowEngine_ResumeAsync(ResumeRequest request) => SendAsync(HttpMethod.Post, "workflow-engine/resume", request);
    public Task WorkflowEngine_LoadProfileAsync(LoadProfileRequest request) => SendAsync(HttpMethod.Post, "workflow-engine/profiles", request);
    public Task<bool> System_IsReadyForAdamAsync() => SendAsync<bool>(HttpMethod.Get, "system/adam-ready");
    public Task System_ConfigureLoggingAsync(ConfigureLoggingRequest request) => SendAsync(HttpMethod.Post, "system/logging", request);
    public Task System_SetupApplicationAsync(SetupApplicationRequest request) => SendAsync(HttpMethod.Post, "system/setup", request);
    public Task<string> System_CreateReportSnapshotAsync(bool isAbort) => SendAsync<string>(HttpMethod.Post, $"system/reports/snapshot?isAbort={isAbort}");
    public Task<string> Results_GetResultsAsync() => SendAsync<string>(HttpMethod.Get, "results");
    public Task<string> Results_GetResultDetailsAsync() => SendAsync<string>(HttpMethod.Get, "results/details");
    public Task<ICollection<SeverityDto>> Results_GetGroupResultsAsync(string guid) => SendAsync<ICollection<SeverityDto>>(HttpMethod.Get, $"results/groups/{Uri.EscapeDataString(guid)}");
    public Task<string> Results_GetActivityResultDetailsAsync(string guid, bool returnFullDetails) => SendAsync<string>(HttpMethod.Get, $"results/activities/{Uri.EscapeDataString(guid)}/details?returnFullDetails={returnFullDetails}");
    public Task Resources_LoadCustomResourcesAsync(LoadCustomResourcesRequest request) => SendAsync(HttpMethod.Post, "resources/custom", request);
    public Task<bool> Resources_LoadCustomResourcesBoolAsync(LoadCustomResourcesRequest request) => SendAsync<bool>(HttpMethod.Post, "resources/custom-bool", request);
    public Task Resources_PurgeResourcesAsync(PurgeResourcesRequest request) => SendAsync(HttpMethod.Post, "resources/purge", request);
    public Task<bool> Resources_PurgeResourcesBoolAsync(PurgeResourcesRequest request) => SendAsync<bool>(HttpMethod.Post, "resources/purge-bool", request);

    /// <summary>
    /// With readResult false the method returns before any read, so the answer body of these calls
    /// is ignored even when there is one.
    /// </summary>
    private Task SendAsync(HttpMethod method, string path, object? body = null) => SendAsync<object>(method, path, body, false);

    /// <summary>
    /// A text/plain answer is taken as the string itself; any other body is read as JSON.
    /// </summary>
    private async Task<T> SendAsync<T>(HttpMethod method, string path, object? body = null, bool readResult = true)
    {
        // Serializing with body.GetType() writes the runtime request type, and a null body sends
        // no content. The using declarations dispose the request and the response when the method
        // returns.
        using var request = new HttpRequestMessage(method, path) { Content = body == null ? null : JsonContent.Create(body, body.GetType(), options: JsonOptions) };
        using var response = await httpClient.SendAsync(request);
        // Throws HttpRequestException for any non-2xx status before anything is read.
        response.EnsureSuccessStatusCode();
        if (!readResult)
            return default!;
        // Only string results take this branch. A text/plain answer Idle comes back as is, and so
        // does an answer with no Content-Type. A JSON string answer goes to the reader below,
        // which removes its quotes.
        if (typeof(T) == typeof(string) && response.Content.Headers.ContentType?.MediaType != "application/json")
            return (T)(object)await response.Content.ReadAsStringAsync();
        // The null-forgiving operator hides that a JSON null answer gives default(T), for example
        // null for the collection from Results_GetGroupResultsAsync.
        return (await response.Content.ReadFromJsonAsync<T>(JsonOptions))!;
    }
}
