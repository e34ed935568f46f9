/*
 * Gives each client test its own HTTP endpoint. The constructor picks a free loopback port,
 * listens under /services/, and starts one background task. That task accepts a single request,
 * stores its method, path, Authorization header and body, and then writes the fixed answer. The
 * recorded properties are set before the response goes out, so they are in place once the client
 * has its answer. Dispose closes the listener.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;

namespace Zalvavia.ServiceClients.Tests;

/// <summary>
/// Answers one HTTP request on 127.0.0.1 with a fixed status and body and records what it got.
/// </summary>
internal sealed class OneRequestServer : IDisposable
{
    private readonly HttpListener _listener = new();

    public Uri BaseAddress { get; }
    public string Method { get; private set; }
    public string PathAndQuery { get; private set; }
    public string Authorization { get; private set; }
    public string Body { get; private set; }

    public OneRequestServer(int status, string contentType, string body)
    {
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        var port = ((IPEndPoint)probe.LocalEndpoint).Port;
        probe.Stop();
        // The base ends in /services/, and HttpListener only accepts requests under its registered
        // prefix.
        BaseAddress = new Uri($"http://127.0.0.1:{port}/services/");
        _listener.Prefixes.Add(BaseAddress.AbsoluteUri);
        _listener.Start();
        _ = Task.Run(async () =>
        {
            // Only one request is awaited; a second request to this server gets no answer.
            var context = await _listener.GetContextAsync();
            Method = context.Request.HttpMethod;
            PathAndQuery = context.Request.Url!.PathAndQuery;
            Authorization = context.Request.Headers["Authorization"];
            using (var reader = new StreamReader(context.Request.InputStream))
            {
                Body = await reader.ReadToEndAsync();
            }
            context.Response.StatusCode = status;
            context.Response.ContentType = contentType;
            var bytes = Encoding.UTF8.GetBytes(body);
            await context.Response.OutputStream.WriteAsync(bytes);
            context.Response.Close();
        });
    }

    public HttpClient CreateClient(bool trailingSlash = true)
    {
        // Trimming the slash lets a test check a client whose base address has no trailing slash.
        return new HttpClient { BaseAddress = trailingSlash ? BaseAddress : new Uri(BaseAddress.AbsoluteUri.TrimEnd('/')) };
    }

    public void Dispose()
    {
        _listener.Close();
    }
}
