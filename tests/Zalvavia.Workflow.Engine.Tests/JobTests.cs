using System.Xml.Linq;
using Zalvavia.Workflow.Engine.Testing;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zalvavia.Workflow.Engine.Tests;

public class JobTests : IDisposable
{
    private const string EscapeJson = "{24FDF41-FB2B-46E9-B4F5-0CF62C93B1A5}";
    private const string FileExistence = "196cfc86-d816-4b0e-8d72-a143cf753423";

    private readonly EngineHarness _harness = TestConfiguration.CreateHarness();

    public void Dispose() => _harness.Dispose();

    /// <summary>
    /// A group with a JSON rule, a loop over two file names whose check reports the missing one,
    /// and a conditional rule that only runs when the escaped JSON came out as expected.
    /// </summary>
    internal static string JobProfile(string condition = "{{p_escaped}}=={{p_expected}}") => $$$"""
        <profile name="Json job" format="AppBased" version="1.0" is_protected="false">
          <severities default_color="Green">
            <severity level="1" name="info" reportcolor="Blue" />
            <severity level="3" name="error" reportcolor="Red" />
          </severities>
          <group guid="g1" id="G1" name="Checks" enabled="true" visible="true" progress_anchor="0" show_in_summary="true">
            <rule guid="r1" id="R1" name="Escape JSON" enabled="true" visible="true" progress_anchor="0" severity="1">
              <implementation internal_id="a1">
                <meta name="id">{{{EscapeJson}}}</meta>
                <param name="json_string">say "hi"/bye</param>
                <param name="save_value_to_variable">p_escaped</param>
              </implementation>
            </rule>
            <loop guid="l1" id="L1" name="Each file" enabled="true" visible="true" progress_anchor="0" foreach="file=[enum]data.json,missing.json">
              <rule guid="l1init" id="L1I" name="Loop init" enabled="true" visible="false" progress_anchor="0" loopinit="true">
                <implementation internal_id="a2">
                  <meta name="id">{{{EscapeJson}}}</meta>
                  <param name="json_string">[mod_param:file]</param>
                  <param name="save_value_to_variable">p_current_file</param>
                </implementation>
              </rule>
              <rule guid="r2" id="R2" name="File exists" enabled="true" visible="true" progress_anchor="0" severity="3">
                <implementation internal_id="a3">
                  <meta name="id">{{{FileExistence}}}</meta>
                  <param name="path">{{r_app_path_original}}</param>
                  <param name="filter">{{p_current_file}}$</param>
                  <param name="check_mode">files</param>
                  <param name="check_type">1</param>
                </implementation>
              </rule>
            </loop>
            <rule guid="r3" id="R3" name="Escaped as expected" enabled="true" visible="true" progress_anchor="0" severity="1" condition="{{{condition}}}">
              <implementation internal_id="a4">
                <meta name="id">{{{FileExistence}}}</meta>
                <param name="path">{{r_app_path_original}}/no-such-folder</param>
                <param name="check_mode">files</param>
              </implementation>
            </rule>
          </group>
        </profile>
        """;

    [Fact]
    public void Job_runs_profile_to_html_and_xml_report_with_its_findings()
    {
        var profile = _harness.WriteFile("profiles/job.xml", JobProfile());
        var application = Path.GetDirectoryName(_harness.WriteFile("app/data.json", "{}"))!;

        var run = _harness.RunJob(profile, application, "/p_expected:say \\\"hi\\\"\\/bye", "/report_keep_xml");

        Assert.True(run.Completed, run.Output);
        Assert.Contains("Results:", run.Output);
        var html = run.Html;
        var xml = run.XmlReport;
        Assert.Contains("missing.json", xml.ToString());
    }
}
