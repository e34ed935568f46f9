/*
 * Runs the workflow engine end to end through EngineHarness. Each test writes the JSON job profile
 * and an application folder, starts a job with command-line arguments, and reads the console
 * lines, the XML and HTML reports and the files next to them. The Results and L10NResults lines
 * give the finding count per severity level, which shows how many rules reported. Two tests
 * replace Console.In or the current directory, both process-wide state, and the assembly attribute
 * turns off parallel test runs.
 */
using System.Xml.Linq;
using Zalvavia.Workflow.Engine.Testing;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Zalvavia.Workflow.Engine.Tests;

public class JobTests : IDisposable
{
    /// <summary>
    /// Action ids, written as the meta id of the implementations in JobProfile.
    /// </summary>
    private const string EscapeJson = "{24FDF41-FB2B-46E9-B4F5-0CF62C93B1A5}";
    private const string FileExistence = "196cfc86-d816-4b0e-8d72-a143cf753423";

    /// <summary>
    /// xUnit builds a new instance for each test, so each test gets its own harness, released in
    /// Dispose.
    /// </summary>
    private readonly EngineHarness _harness = TestConfiguration.CreateHarness();

    public void Dispose() => _harness.Dispose();

    /// <summary>
    /// A group with a JSON rule, a loop over two file names whose check reports the missing one,
    /// and a conditional rule that only runs when the escaped JSON came out as expected.
    /// </summary>
    internal static string JobProfile(string condition = "eq_str[{{p_escaped}},{{p_expected}}]") => $$$"""
        <profile name="Json job" format="AppBased" version="1.0" is_protected="false">
          <settings>
            <setting name="r_editor_debug">false</setting>
            <setting name="r_module_context_activity"></setting>
            <setting name="r_invoke_item_context_activity"></setting>
            <setting name="r_keep_raw_xml_reports">false</setting>
            <setting name="r_report_copy_to_zip_application">false</setting>
          </settings>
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
                  <param name="check_mode">files_in_folder</param>
                  <param name="check_type">?</param>
                </implementation>
              </rule>
            </loop>
            <rule guid="r3" id="R3" name="Escaped as expected" enabled="true" visible="true" progress_anchor="0" severity="1" condition="{{{condition}}}">
              <implementation internal_id="a4">
                <meta name="id">{{{FileExistence}}}</meta>
                <param name="path" enable_user_edit="true">{{r_app_path_original}}/no-such-folder</param>
                <param name="check_mode">single_folder</param>
              </implementation>
            </rule>
          </group>
        </profile>
        """;

    /// <summary>
    /// Writes the default profile and an application folder holding only data.json. The loop
    /// therefore finds data.json and reports missing.json.
    /// </summary>
    private JobRun Run(params string[] arguments)
    {
        var profile = _harness.WriteFile("profiles/job.xml", JobProfile());
        var application = Path.GetDirectoryName(_harness.WriteFile("app/data.json", "{}"))!;
        // The C# literal gives the argument /p_expected:say \"hi\"\/bye, the JSON-escaped form of
        // say "hi"/bye. r3's condition holds when the escape action produces that text. Arguments
        // passed by a test come after this one.
        return _harness.RunJob(profile, application, arguments.Prepend("/p_expected:say \\\"hi\\\"\\/bye").ToArray());
    }

    /// <summary>
    /// Single throws unless exactly one check carries the id, so a check that is absent fails here
    /// instead of returning an empty list.
    /// </summary>
    private static string[] Findings(XDocument report, string checkId)
        => report.Descendants("check").Single(check => (string?)check.Element("id") == checkId)
            .Elements("findings").Elements("subject").Elements("finding").Select(finding => finding.Value).ToArray();

    [Fact]
    public void Job_runs_profile_to_html_and_xml_report_with_its_findings()
    {
        var run = Run();

        Assert.True(run.Completed, run.Output);
        // Level 1 has one finding (r3's missing folder) and level 3 has one (missing.json); r1's
        // escape reports nothing.
        Assert.Equal("1:1;3:1;", run.Line("Results"));
        // The same counts appear under the capitalized severity names, before the bar.
        Assert.StartsWith("Info:1;Error:1|", run.Line("L10NResults"));
        var report = run.XmlReport;
        Assert.Empty(Findings(report, "r1"));
        Assert.Equal(new[] { "missing.json" }, Findings(report, "r2"));
        Assert.Single(Findings(report, "r3"), finding => finding.EndsWith("/app/no-such-folder"));
        var html = run.Html;
        Assert.Contains("<h3 style=\"color: Red\">File exists</h3>", html);
        Assert.Contains("<td>missing.json</td>", html);
        Assert.Contains("Missing files", html);
        Assert.Contains("<title>job.xml - app</title>", html);
        Assert.Contains("<th>Profile path</th>", html);
        // The report folder keeps a copy of the profile. Its rules come out in document order,
        // with the loop init rule included.
        var profileCopy = XDocument.Load(Path.Combine(run.ReportFolder, "files", "profile.xml"));
        Assert.Equal(new[] { "r1", "l1init", "r2", "r3" }, profileCopy.Descendants("rule").Select(rule => (string?)rule.Attribute("guid")));
    }

    [Fact]
    public void Job_asked_for_a_pdf_report_renders_it_with_fop()
    {
        var run = Run("/generate_pdf_report");

        // The PDF sits beside the HTML report with the extension changed; its first four bytes are
        // the %PDF header.
        var pdf = File.ReadAllBytes(Path.ChangeExtension(run.HtmlReportPath, ".pdf"));
        Assert.Equal("%PDF", System.Text.Encoding.ASCII.GetString(pdf, 0, 4));
    }

    /// <summary>/format: without a profile looks the format up in the shipped
    /// Profiles/AutoDetectMappings.xml, which maps none: the console asks for the profile.</summary>
    [Fact]
    public void Unmapped_format_asks_for_the_profile()
    {
        // Console.In is process-wide, so it is saved here and restored in finally for later tests.
        var input = Console.In;
        // The one line read becomes the answer to the profile prompt.
        Console.SetIn(new StringReader(Path.Combine(_harness.WorkFolder, "profiles", "job.xml") + Environment.NewLine));
        try
        {
            // With no profile given and batch mode off, the unmapped format leaves the console to
            // prompt.
            var run = Run("/profile:", "/format:ectd", "/batch_mode:false");

            Assert.True(run.Completed, run.Output);
            // Profile: must appear as a whole line of output: the prompt itself.
            Assert.Contains("Profile:", run.Lines);
            Assert.Equal("1:1;3:1;", run.Line("Results"));
        }
        finally
        {
            Console.SetIn(input);
        }
    }

    [Fact]
    public void A_check_at_a_severity_the_profile_does_not_declare_is_counted_under_its_level()
    {
        // Only r2 carries severity="3"> in the profile, so this moves just that rule to level 2,
        // which the severities list does not declare.
        var profile = _harness.WriteFile("profiles/job.xml", JobProfile().Replace("severity=\"3\">", "severity=\"2\">"));
        var application = Path.GetDirectoryName(_harness.WriteFile("app/data.json", "{}"))!;
        var run = _harness.RunJob(profile, application, "/p_expected:say \\\"hi\\\"\\/bye");

        Assert.True(run.Completed, run.Output);
        // The declared levels keep their order, with a zero for level 3, and the undeclared level
        // 2 is appended after them.
        Assert.Equal("1:1;3:0;2:1;", run.Line("Results"));
        // Level 2 has no name, so the localized line shows its number.
        Assert.StartsWith("Info:1;Error:0;2:1|", run.Line("L10NResults"));
    }

    [Fact]
    public void Loop_over_the_text_of_a_short_named_xml_file_runs_its_body_for_each_node()
    {
        // The loop now takes the text of each f node in list.xml, selected by the XPath //f.
        var profile = _harness.WriteFile("profiles/job.xml", JobProfile().Replace("[enum]data.json,missing.json", "[xmltext]list.xml[xpath]//f"));
        _harness.WriteFile("app/list.xml", "<l><f>data.json</f><f>missing.json</f></l>");
        var application = Path.GetDirectoryName(_harness.WriteFile("app/data.json", "{}"))!;
        var currentDirectory = Directory.GetCurrentDirectory();
        // list.xml is named without a folder. The application folder is made current for the run
        // and restored in finally.
        Directory.SetCurrentDirectory(application);
        try
        {
            var run = _harness.RunJob(profile, application, "/p_expected:say \\\"hi\\\"\\/bye");

            Assert.Equal("1:1;3:1;", run.Line("Results"));
            Assert.Equal(new[] { "missing.json" }, Findings(run.XmlReport, "r2"));
        }
        finally
        {
            Directory.SetCurrentDirectory(currentDirectory);
        }
    }

    [Fact]
    public void Rule_under_a_false_condition_does_not_run()
    {
        // Run places the default p_expected first. This later value is the one used, as the 1:0
        // count shows: r3's condition is false.
        var run = Run("/p_expected:something else");

        Assert.Equal("1:0;3:1;", run.Line("Results"));
        Assert.Empty(Findings(run.XmlReport, "r3"));
    }

    [Fact]
    public void Command_line_sets_action_parameters_and_disables_items()
    {
        // r3's path now points at the application folder, which exists, so r3 reports nothing. r2
        // is disabled, so level 3 shows 0 and r2 has no check in the report.
        var run = Run("/set_param_r3!0_path:{{r_app_path_original}}", "/disable_item:r2");

        Assert.Equal("1:0;3:0;", run.Line("Results"));
        Assert.DoesNotContain(run.XmlReport.Descendants("check"), check => (string?)check.Element("id") == "r2");
    }

    [Fact]
    public void Report_folder_is_named_after_application_and_job_when_asked()
    {
        // A fresh id keeps this run's folder apart from any other under the same report base.
        var jobId = "job" + Guid.NewGuid().ToString("N");
        var byJob = Run("/p_report_folder_mode:jobid", $"/r_job_id:{jobId}");
        var plain = Run("/nodatetimefolder");

        Assert.Equal(Path.Combine(byJob.ReportBase, "app", jobId, "Report.html"), byJob.HtmlReportPath);
        Assert.Equal(Path.Combine(plain.ReportBase, "app", "Report.html"), plain.HtmlReportPath);
        // Without either option, the folder name is a timestamp with 1 to 3 digits of
        // milliseconds.
        Assert.Matches(@"^\d{4}-\d\d-\d\d--\d\d-\d\d-\d\d-\d{1,3}$", Path.GetFileName(Run().ReportFolder));
    }
}
