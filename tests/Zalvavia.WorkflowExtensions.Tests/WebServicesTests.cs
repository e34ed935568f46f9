/*
 * Runs REST rules through the engine against an HttpListener that the test hosts on a free
 * loopback port. The constructor picks the port, starts the listener and launches Serve in the
 * background before any test runs. Serve answers each request until Dispose closes the listener,
 * which makes GetContextAsync throw and ends the loop. Each test builds a job from Rule entries,
 * runs it with RunJob, then checks the job variables, the saved response file and the findings its
 * rules report.
 */
using System.Net;
using System.Net.Sockets;
using System.Text;
using Zalvavia.Workflow.Engine.Testing;
using Zalvavia.Workflow.Engine.Tests;
using Xunit;
using static Zalvavia.WorkflowExtensions.Tests.GeneralTests;
using static Zalvavia.WorkflowExtensions.Tests.UtilitiesTests;

namespace Zalvavia.WorkflowExtensions.Tests;

/// <summary>
/// The WebServices extension through the engine: REST calls to a listener of the test on
/// 127.0.0.1 that answers "/items" with what it received and every other path with 404.
/// </summary>
public sealed class WebServicesTests : IDisposable
{
    private const string Rest = "e59d1fc8-a9e6-435f-89c6-7c479a02c9f0";

    private readonly EngineHarness _harness = TestConfiguration.CreateHarness();
    private readonly HttpListener _listener = new();
    private readonly string _url;

    public WebServicesTests()
    {
        // Binding to port 0 lets the OS choose a free port; the probe is stopped right after its
        // port is read so that the HttpListener can claim that port for its prefix.
        var probe = new TcpListener(IPAddress.Loopback, 0);
        probe.Start();
        _url = $"http://127.0.0.1:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        // HttpListener needs the prefix to end in a slash; the rules append "items" or "nothing"
        // to this URL.
        _listener.Prefixes.Add(_url);
        _listener.Start();
        // The discard means Serve's task is never awaited; it keeps running on the thread pool
        // until the listener is closed.
        _ = Task.Run(Serve);
    }

    public void Dispose()
    {
        // Closing the listener makes the pending GetContextAsync in Serve throw, which ends its
        // loop.
        _listener.Close();
        _harness.Dispose();
    }

    private async Task Serve()
    {
        while (_listener.IsListening)
        {
            HttpListenerContext context;
            try
            {
                context = await _listener.GetContextAsync();
            }
            catch (Exception exception) when (exception is HttpListenerException or ObjectDisposedException)
            {
                // Either exception here comes from Close, so the loop ends quietly.
                return;
            }
            var request = context.Request;
            var body = await new StreamReader(request.InputStream).ReadToEndAsync();
            // Only the path /items is found; "/nothing" gets 404 and the text "no such item".
            var found = request.Url!.AbsolutePath == "/items";
            context.Response.StatusCode = found ? 200 : 404;
            context.Response.Headers["X-Served"] = "stand-in";
            // For /items the answer is the method, content type, X-Token header and request body
            // joined by spaces, e.g. "POST application/json abc {...}"; a missing header leaves an
            // empty field between two spaces.
            var answer = Encoding.UTF8.GetBytes(found ? $"{request.HttpMethod} {request.ContentType} {request.Headers["X-Token"]} {body}" : "no such item");
            await context.Response.OutputStream.WriteAsync(answer);
            // Closing the response sends it to the client.
            context.Response.Close();
        }
    }

    [Fact]
    public void Job_posts_to_a_rest_endpoint_and_keeps_the_answer()
    {
        var file = Path.Combine(_harness.WorkFolder, "answer.txt");
        // One rule sends a JSON body with a non-ASCII character and a header given as name=value,
        // and saves the answer, status code, headers and success flag to variables and the answer
        // to a file.
        var (_, variables) = RunJob(_harness, ["p_answer", "p_code", "p_ok", "p_headers_"],
        [
            Rule("post", Rest, ("url", _url + "items"), ("method", "POST"), ("content_type", "application/json"), ("data", "{\"name\":\"ü\"}"),
                ("header_token", "X-Token=abc"), ("save_response_to", "p_answer"), ("save_response_to_file", file), ("save_response_code_to", "p_code"),
                ("save_response_headers_to", "p_headers"), ("save_success_to", "p_ok")),
        ]);

        // The echo proves that the method, content type, X-Token header and UTF-8 body all reached
        // the listener unchanged.
        Assert.Equal("POST application/json abc {\"name\":\"ü\"}", variables["p_answer"]);
        Assert.Equal(variables["p_answer"], File.ReadAllText(file));
        // Variables hold text, so the status code and success flag compare as "200" and "true".
        Assert.Equal(("200", "true"), (variables["p_code"], variables["p_ok"]));
        Assert.Contains("<header name=\"X-Served\">stand-in</header>", variables["p_headers_"]);
    }

    [Fact]
    public void Failing_status_keeps_its_answer_and_an_unreachable_server_is_an_error()
    {
        // "missing" reaches the server but gets 404, "down" targets port 1 on loopback where
        // nothing listens, and "bad" has a URL that cannot be parsed.
        var (run, variables) = RunJob(_harness, ["p_code", "p_answer", "p_ok", "p_talked", "p_down_ok", "p_down_talked", "p_down_error", "p_bad_error"],
        [
            Rule("missing", Rest, ("url", _url + "nothing"), ("method", "GET"), ("save_response_to", "p_answer"), ("save_response_code_to", "p_code"),
                ("save_success_to", "p_ok"), ("save_communication_success_to", "p_talked")),
            Rule("down", Rest, ("url", "http://127.0.0.1:1/items"), ("method", "GET"), ("save_success_to", "p_down_ok"),
                ("save_communication_success_to", "p_down_talked"), ("save_error_to", "p_down_error"), ("report_error", "true")),
            Rule("bad", Rest, ("url", "no url"), ("method", "GET"), ("save_error_to", "p_bad_error")),
        ]);

        // A 404 still keeps its body and sets communication success to true while success is
        // false, so the two flags tell a failing status apart from no answer.
        Assert.Equal(("404", "no such item", "false", "true"), (variables["p_code"], variables["p_answer"], variables["p_ok"], variables["p_talked"]));
        // The two flags differ in case here: success comes out as "False", communication success
        // as "false".
        Assert.Equal(("False", "false"), (variables["p_down_ok"], variables["p_down_talked"]));
        Assert.Contains("refused", variables["p_down_error"]);
        // report_error makes the unreachable server add exactly one finding.
        Assert.Single(Findings(run, "down"));
        Assert.Contains("URI", variables["p_bad_error"]);
    }
}
