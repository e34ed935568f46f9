/*
 * Runs two engines from one harness. The first loads a profile whose rule r1 works on p_from_b;
 * the second reaches the first by its listener id, either from a job's actions or directly through
 * the listener it gets back. The constructor initializes the first engine and reads its id;
 * Dispose closes that engine before the harness.
 */
using Zalvavia.Workflow.Engine.Testing;
using Xunit;

namespace Zalvavia.Workflow.Engine.Tests;

/// <summary>
/// An initialized engine serves its local web API on its unix socket; another engine reaches it
/// through GetEngineListener(id), the client adapter and WorkflowEngineClient.
/// </summary>
public class ApiTests : IDisposable
{
    /// <summary>
    /// xUnit creates a new instance for each test, so every test gets its own harness and engines.
    /// </summary>
    private readonly EngineHarness _harness = TestConfiguration.CreateHarness();
    private readonly IEngineContainer _first;
    private readonly string _firstId;

    /// <summary>The first engine: the job profile, its JSON rule r1 escaping what p_from_b holds.</summary>
    public ApiTests()
    {
        _first = _harness.CreateEngine();
        _first.Initialize();
        // The job profile is reused with its literal say "hi"/bye replaced by {{p_from_b}}, so r1
        // works on whatever p_from_b holds when it runs.
        _first.LoadProfile(_harness.WriteFile("profiles/first.xml", JobTests.JobProfile().Replace("say \"hi\"/bye", "{{p_from_b}}")), "en-US");
        // The id other engines pass to GetEngineListener or to job_id to reach this engine. It is
        // read after Initialize and after the profile has loaded.
        _firstId = _first.GetVariable<string>("r_engine_listener_id");
    }

    public void Dispose()
    {
        // The engine goes first, then the harness that owns its files.
        _first.Dispose();
        _harness.Dispose();
    }

    [Fact]
    public void Job_sets_a_variable_in_another_engine_and_runs_its_item()
    {
        // The job profile's settings and severities, with a group driving the first engine.
        var jobProfile = JobTests.JobProfile();
        // Keeps everything in the job profile before its first group, which holds the settings and
        // severities, and appends a new group plus the closing tag. D1 and D2 target {{p_target}};
        // D3 targets an id no engine has.
        var profile = _harness.WriteFile("profiles/second.xml", jobProfile[..jobProfile.IndexOf("  <group")] + """
              <group guid="g1" id="G1" name="Drive" enabled="true" visible="true" progress_anchor="0" show_in_summary="true">
                <rule guid="d1" id="D1" name="Set" enabled="true" visible="true" progress_anchor="0" severity="3">
                  <implementation internal_id="a1">
                    <meta name="id">{24929783-9CE0-4784-AB80-7C3636FFCF0B}</meta>
                    <param name="job_id">{{p_target}}</param>
                    <param name="variable_name">p_from_b</param>
                    <param name="value">a/"b"</param>
                  </implementation>
                </rule>
                <rule guid="d2" id="D2" name="Run" enabled="true" visible="true" progress_anchor="0" severity="3">
                  <implementation internal_id="a2">
                    <meta name="id">{9D35A972-650D-47D3-ADDA-77A2B38D4E57}</meta>
                    <param name="job_id">{{p_target}}</param>
                    <param name="item_guid">r1</param>
                    <param name="report_error">true</param>
                  </implementation>
                </rule>
                <rule guid="d3" id="D3" name="Unknown job" enabled="true" visible="true" progress_anchor="0" severity="3">
                  <implementation internal_id="a3">
                    <meta name="id">{24929783-9CE0-4784-AB80-7C3636FFCF0B}</meta>
                    <param name="job_id">no-such-engine</param>
                    <param name="variable_name">p_from_b</param>
                    <param name="value">x</param>
                    <param name="report_error">true</param>
                  </implementation>
                </rule>
              </group>
            </profile>
            """);
        var application = Path.GetDirectoryName(_harness.WriteFile("app/data.json", "{}"))!;

        // /p_target hands the first engine's listener id to the job as a variable.
        var run = _harness.RunJob(profile, application, $"/p_target:{_firstId}");

        // Level 3 counts one result, the failure D3 reports; level 1 counts none.
        Assert.Equal("1:0;3:1;", run.Line("Results"));
        // The value with its slash and quotes arrives in the other engine unchanged.
        Assert.Equal("a/\"b\"", _first.GetVariable<string>("p_from_b"));
        // After D2 ran r1 remotely, p_escaped holds the value with / and each " escaped by a
        // backslash.
        Assert.Equal("a\\/\\\"b\\\"", _first.GetVariable<string>("p_escaped"));
        var failed = run.XmlReport.Descendants("check").Single(check => (string?)check.Element("id") == "d3");
        // The failing check for d3 names the unknown job id in its report.
        Assert.Contains("no-such-engine", failed.ToString());
    }

    [Fact]
    public void Client_reads_and_sets_variables_signals_and_reports_errors_over_the_socket()
    {
        using var second = _harness.CreateEngine();
        second.Initialize();
        // For another engine's id GetEngineListener returns a client adapter; for the engine's own
        // id it returns that engine's Listener.
        var remote = second.GetEngineListener(_firstId);

        Assert.IsType<WorkflowEngineClientAdapter>(remote);
        Assert.Same(second.Listener, second.GetEngineListener(second.GetVariable<string>("r_engine_listener_id")));
        // The first engine, with no job running, reports its status as "?".
        Assert.Equal("?", remote.GetEngineStatus());
        Assert.Equal("false", remote.Get("r_editor_debug"));
        // Get with a default returns that default for a missing variable; without a default, the
        // missing variable comes back below as a 404.
        Assert.Equal("fallback", remote.Get("p_missing", "fallback"));
        remote.Set("p_from_b", "set remotely");
        Assert.Equal("set remotely", _first.GetVariable<string>("p_from_b"));
        // The reply to a signal is the signal's own text.
        Assert.Equal("ping", remote.SendSignal("ping"));

        var missing = Assert.Throws<HttpRequestException>(() => remote.Get("p_missing"));
        Assert.Equal(System.Net.HttpStatusCode.NotFound, missing.StatusCode);
        // An unknown action parameter is refused with 400.
        var badParameter = Assert.Throws<HttpRequestException>(() => remote.SetActionParam("r1", 0, "no_such_param", "x", true));
        Assert.Equal(System.Net.HttpStatusCode.BadRequest, badParameter.StatusCode);
        // An unknown id still yields a listener; the failure only appears when that listener is
        // called.
        Assert.Throws<HttpRequestException>(() => second.GetEngineListener("no-such-engine").GetEngineStatus());
        // A module file that is not XML makes RunModule fail over the socket as an
        // HttpRequestException.
        Assert.Throws<HttpRequestException>(() => remote.RunModule(_harness.WriteFile("modules/broken.xml", "no module"), false));
    }
}
