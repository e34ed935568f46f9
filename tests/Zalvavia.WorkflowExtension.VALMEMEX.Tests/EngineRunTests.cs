using System.Xml.Linq;
using Zalvavia.Data;
using Zalvavia.Data.Tests;
using Zalvavia.Testing;
using Zalvavia.Workflow.Engine.Testing;
using Zalvavia.Workflow.Engine.Tests;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache;

namespace Zalvavia.WorkflowExtension.VALMEMEX.Tests;

/// <summary>
/// VALMEMEX through the engine as JobWorkerConsole runs it, in a solution context (the services
/// stand-in) whose Foundation database is the private PostgreSQL server: the database cache gives
/// the findings the local cache gives.
/// </summary>
public sealed class EngineRunTests : IClassFixture<PostgresServer>, IDisposable
{
    private const string ReferencedDocumentsCheck = "referenced-documents";

    private readonly PostgresServer _server;
    private readonly ServicesStandIn _standIn;
    private readonly string _work;
    // Lower case: the engine and the cache keep application paths lowercased.
    private readonly string _application = Path.Combine(Path.GetTempPath(), "valmemex-" + Guid.NewGuid().ToString("N"), "123456");

    public EngineRunTests(PostgresServer server)
    {
        _server = server;
        using (var connector = new DbConnector(server.ConnectionString))
            connector.ExecuteCommand("DROP SCHEMA IF EXISTS evalidator_submission_cache CASCADE");
        DatabaseSubmissionCache.CreateSchema(server.ConnectionString);

        var root = EngineHarness.ConfigRoot;
        _standIn = new ServicesStandIn(root);
        _standIn.Server.Core.AddUser(Environment.UserName, "secret");
        File.WriteAllText(Path.Combine(root, "Foundation", "CurrentConfig", "database.xml"),
            new XElement("database", new XAttribute("default", "main"),
                new XElement("connection", new XAttribute("name", "main"), new XAttribute("provider", "Postgres"),
                    new XAttribute("connectionString", server.ConnectionString.ConnectionString))).ToString());
        File.WriteAllText(Directory.CreateDirectory(Path.Combine(root, "Automator", "DTD")).FullName + "/eCTD4_settings.xml", EctdApplication.RegionSettings);
        _work = Path.GetDirectoryName(_application)!;

        EctdApplication.WriteSequence(_application, 1, "First title");
        EctdApplication.WriteSequence(_application, 2, "Second title");
    }

    [Fact]
    public void DatabaseCacheFindsWhatTheLocalCacheFinds()
    {
        var local = Run("local", 2);
        Assert.Equal(new[] { "doc-9" }, local);

        Run("database", 1);
        Assert.Equal(local, Run("database", 2));
        Assert.Equal(local, Run("database_reset_application", 2));
        using var connector = new DbConnector(_server.ConnectionString);
        Assert.Equal(2L, connector.GetScalarValue("SELECT count(*) FROM evalidator_submission_cache.submission_unit"));
    }

    public void Dispose()
    {
        _standIn.Dispose();
        Directory.Delete(_work, true);
    }

    /// <summary>
    /// Runs in an engine of its own (an extension keeps the submission cache it made first) and
    /// sets the application scope on sequence N, checks that the documents its contexts of use
    /// reference are defined, and persists the sequence.
    /// </summary>
    private string[] Run(string cacheType, int sequence)
    {
        using var harness = TestConfiguration.CreateHarness();
        var cvFolder = Directory.CreateDirectory(Path.Combine(_work, "cv")).FullName;
        var profile = harness.WriteFile("profiles/valmemex.xml", $$$"""
            <profile name="VALMEMEX" format="AppBased" version="1.0" is_protected="false">
              <settings>
                <setting name="r_editor_debug">false</setting>
                <setting name="r_module_context_activity"></setting>
                <setting name="r_invoke_item_context_activity"></setting>
                <setting name="r_keep_raw_xml_reports">false</setting>
                <setting name="r_report_copy_to_zip_application">false</setting>
                <setting name="r_submission_cache">{{{cacheType}}}</setting>
              </settings>
              <severities default_color="Green">
                <severity level="3" name="error" reportcolor="Red" />
              </severities>
              <group guid="g1" id="G1" name="eCTD 4.0" enabled="true" visible="true" progress_anchor="0" show_in_summary="true">
                <rule guid="scope" id="SCOPE" name="Application scope" enabled="true" visible="true" progress_anchor="0" severity="3">
                  <implementation internal_id="a1">
                    <meta name="id">{8256EA22-32F7-466B-8D23-4895B96E782C}</meta>
                    <param name="xml_file">{{r_app_path}}/{{{sequence}}}/submissionunit.xml</param>
                    <param name="region">US</param>
                    <param name="application_number">123456</param>
                    <param name="application_type">nda</param>
                    <param name="application_root_id">app-root</param>
                    <param name="submission_root_id">sub-root</param>
                    <param name="cv_folder_paths">{{{cvFolder}}}</param>
                    <param name="ovewrite_sequence_based_on">ApplicationIdExtension,ApplicationCode,SequenceNumber</param>
                    <param name="report_error">true</param>
                  </implementation>
                </rule>
                <rule guid="{{{ReferencedDocumentsCheck}}}" id="DOCS" name="Referenced documents defined" enabled="true" visible="true" progress_anchor="0" severity="3">
                  <implementation internal_id="a2">
                    <meta name="id">{E12FFFB6-FF88-4355-A776-FA3D90FBCDFC}</meta>
                    <param name="report_error">true</param>
                  </implementation>
                </rule>
                <rule guid="persist" id="PERSIST" name="Persist sequence" enabled="true" visible="true" progress_anchor="0" severity="3">
                  <implementation internal_id="a3">
                    <meta name="id">{D604188A-DD86-4542-AC02-79FC1821986D}</meta>
                    <param name="report_error">true</param>
                  </implementation>
                </rule>
              </group>
            </profile>
            """);
        var run = harness.RunJob(profile, _application);
        Assert.True(run.Completed, run.Output);
        Assert.Empty(Findings(run, "scope"));
        Assert.Empty(Findings(run, "persist"));
        return Findings(run, ReferencedDocumentsCheck);
    }

    /// <summary>
    /// The findings of the check in the XML report (beside which the scope writes cv.xml).
    /// </summary>
    private static string[] Findings(JobRun run, string check)
        => XDocument.Load(Directory.EnumerateFiles(run.ReportFolder, "*.xml").Single(path => !path.EndsWith("profile.xml") && !path.EndsWith("cv.xml")))
            .Descendants("check").Single(c => (string?)c.Element("id") == check)
            .Elements("findings").Elements("subject").Elements("finding").Select(finding => finding.Value).ToArray();
}
