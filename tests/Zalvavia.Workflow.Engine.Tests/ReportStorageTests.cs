/*
 * Each test instance creates the database schema, adds the save-results flag to system.config and
 * writes database.xml pointing at the fixture's server. Dispose restores system.config and deletes
 * the files that were added. The first test stores a job's report and reads it back with ReadBack,
 * a profile of six database actions. It checks the files they write, the translation texts kept
 * with the report, and the deletion of the report context. The other tests check how report
 * contexts deserialize, and the findings the actions give when no database is configured.
 */
using System.Xml.Linq;
using System.Xml.Serialization;
using Zalvavia.Data;
using Zalvavia.Data.Tests;
using Zalvavia.Testing;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Models;
using Zalvavia.Workflow.Engine.Reporting.ReportStorage;
using Zalvavia.Workflow.Engine.Testing;
using Xunit;

namespace Zalvavia.Workflow.Engine.Tests;

/// <summary>
/// Reports stored where the configuration names a database (system.config's
/// jobhandler_svc_save_results_in_database with Foundation/CurrentConfig/database.xml), here a
/// private PostgreSQL server, and read back by the Internal extension's database actions: some
/// through the engine's report storage, some through JobManagementServices (its stand-in reads the
/// same database).
/// </summary>
public sealed class ReportStorageTests : IClassFixture<PostgresServer>, IDisposable
{
    /// <summary>
    /// Action ids that ReadBack's profile places in the meta id elements; each is used only there.
    /// </summary>
    private const string GetReportFromDatabase = "{473B850A-8D91-474E-955A-3A37C9510DD3}";
    private const string GetAppSeqsFromDatabase = "{80D5EC04-52DD-4A21-BC26-FAD020544860}";
    private const string GetResultsFromDatabase = "{D2A9506F-04D9-4B46-875B-08BF1FBF73D4}", GetReportContextsFromDatabase = "{430E7638-AC7E-479E-A2CE-BE707575ED2F}";
    private const string DeleteReportContextFromDatabase = "{F8C928E5-1942-49E5-875F-2F1CEEEB468C}", WriteValueToFile = "31ed659c-293f-4a4b-9a26-2cd54804cdc3";

    private readonly PostgresServer _server;
    /// <summary>
    /// Created with the config root for every test instance and disposed in Dispose, after the
    /// harness.
    /// </summary>
    private readonly ServicesStandIn _standIn = new(EngineHarness.ConfigRoot);
    private readonly EngineHarness _harness;
    private readonly string _systemConfig = Path.Combine(EngineHarness.ConfigRoot, "Automator", "system.config");
    private readonly string _databaseXml = Path.Combine(EngineHarness.ConfigRoot, "Foundation", "CurrentConfig", "database.xml");
    /// <summary>
    /// The text of system.config before the flag is added. Dispose writes it back, so later tests
    /// see the file unchanged.
    /// </summary>
    private readonly string _originalSystemConfig;

    public ReportStorageTests(PostgresServer server)
    {
        _server = server;
        // Runs for every test instance, because xUnit builds a new instance per test while the
        // PostgresServer fixture is shared across the class.
        ZalvaviaDataReportStorage.CreateSchema(server.ConnectionString);
        _originalSystemConfig = File.ReadAllText(_systemConfig);
        var systemConfig = XDocument.Parse(_originalSystemConfig);
        // Appends an add element to appSettings that sets jobhandler_svc_save_results_in_database
        // to true. The ! assumes system.config has a root with an appSettings element.
        systemConfig.Root!.Element("appSettings")!.Add(new XElement("add", new XAttribute("key", "jobhandler_svc_save_results_in_database"), new XAttribute("value", "true")));
        systemConfig.Save(_systemConfig);
        Directory.CreateDirectory(Path.GetDirectoryName(_databaseXml)!);
        // database.xml declares a single connection, main, as the default, with the Postgres
        // provider and the fixture's connection string.
        File.WriteAllText(_databaseXml, new XElement("database", new XAttribute("default", "main"),
            new XElement("connection", new XAttribute("name", "main"), new XAttribute("provider", "Postgres"),
                new XAttribute("connectionString", server.ConnectionString.ConnectionString))).ToString());
        // The harness is created only after both config files have been changed, so the engines it
        // starts see the database settings.
        _harness = TestConfiguration.CreateHarness();
    }

    public void Dispose()
    {
        _harness.Dispose();
        _standIn.Dispose();
        // Removes servicehosts.xml from the current config folder and restores system.config, as
        // well as deleting database.xml, so none of these outlive the test.
        File.Delete(Path.Combine(EngineHarness.ConfigRoot, "Foundation", "CurrentConfig", "servicehosts.xml"));
        File.WriteAllText(_systemConfig, _originalSystemConfig);
        File.Delete(_databaseXml);
    }

    [Fact]
    public void Job_stores_its_report_in_the_database_where_the_actions_read_it_back()
    {
        // A fresh job id per run keeps this test's rows apart from any others in the shared
        // database.
        var jobId = "job" + Guid.NewGuid().ToString("N");
        var application = Path.GetDirectoryName(_harness.WriteFile("app/data.json", "{}"))!;
        using var connector = new DbConnector(_server.ConnectionString);
        // The report keeps the texts of the revision current when it was stored.
        const string translation = "INSERT INTO foundation.jm_report_translation VALUES ('Automator', {0}, 'i18n_severity_error', 'text {0}')";
        connector.ExecuteCommand(string.Format(translation, 1));
        connector.ExecuteCommand(string.Format(translation, 2));
        // Revisions 1 and 2 exist before the job runs and revision 3 is added after it, so the
        // stored report must carry text 2, the latest one at storing time.
        var stored = _harness.RunJob(_harness.WriteFile("profiles/job.xml", JobTests.JobProfile()), application,
            $"/r_job_id:{jobId}", "/p_save_results_in_database:true", "/p_expected:say \\\"hi\\\"\\/bye");
        // One result at level 1 and one at level 3; results.xml below lists the same two checks
        // with these counts.
        Assert.Equal("1:1;3:1;", stored.Line("Results"));
        connector.ExecuteCommand(string.Format(translation, 3));

        // Runs the six actions. The last one deletes the job's report context, which the asserts
        // at the end depend on.
        var read = ReadBack(jobId, application);

        // No read-back action reported a finding, so each of them found its data.
        Assert.Empty(read.XmlReport.Descendants("finding"));
        var report = XDocument.Load(Path.Combine(_harness.WorkFolder, "report.xml"));
        // Check r2 of the stored report carries exactly one finding, naming missing.json.
        var check = report.Descendants("check").Single(c => (string?)c.Element("id") == "r2");
        Assert.Equal("missing.json", check.Descendants("finding").Single().Value);
        // text 2 present and text 3 absent shows the report keeps the translation that was current
        // when it was stored.
        Assert.Contains("text 2", report.ToString());
        Assert.DoesNotContain("text 3", report.ToString());
        // The sequences action found this job's id among the jobs of application app.
        Assert.Equal(jobId, XDocument.Load(Path.Combine(_harness.WorkFolder, "seqs.xml")).Descendants("sJobId").Single().Value);

        var results = XDocument.Load(Path.Combine(_harness.WorkFolder, "results.xml")).Root!.Elements("Table");
        // Each row is read as activity path, severity and count, and the rows must come in this
        // order.
        Assert.Equal(["Checks/Each file/File exists:3:1", "Checks/Escaped as expected:1:1"], results.Select(r => $"{r.Element("sActivityPath")!.Value}:{r.Element("nSeverity")!.Value}:{r.Element("nCount")!.Value}"));
        var context = XDocument.Load(Path.Combine(_harness.WorkFolder, "contexts.xml")).Root!.Elements("reportContext").Single();
        Assert.Equal((jobId, "app"), (context.Element("jobId")!.Value, context.Element("application")!.Value));
        // The context's severity counts match the run's Results line, 1:1;3:1;.
        Assert.Equal(["1:1", "3:1"], context.Descendants("severity").Select(severity => $"{severity.Attribute("level")!.Value}:{severity.Attribute("count")!.Value}"));

        // The context went with the read-back's last action.
        Assert.Equal(0L, connector.GetScalarValue("SELECT count(*) FROM foundation.jm_report_structure"));
        // A second read-back no longer finds the report: the report check now has a finding, and
        // the results and contexts files come out with no elements.
        Assert.NotEmpty(ReadBack(jobId, application).XmlReport.Descendants("check").Single(c => (string?)c.Element("id") == "report").Descendants("finding"));
        Assert.Empty(XDocument.Load(Path.Combine(_harness.WorkFolder, "results.xml")).Root!.Elements());
        Assert.Empty(XDocument.Load(Path.Combine(_harness.WorkFolder, "contexts.xml")).Root!.Elements());
    }

    [Fact]
    public void Report_contexts_as_the_contexts_action_writes_them_read_back_with_their_attributes()
    {
        const string xml = """<root><reportContext><jobId>j1</jobId><attributes><attribute key="a"><value>1</value><value>2</value></attribute></attributes></reportContext></root>""";

        // Reads the contexts XML directly with XmlSerializer, in the same shape the contexts
        // action writes, with no database involved.
        var read = (ReportContextWrapper)new XmlSerializer(typeof(ReportContextWrapper)).Deserialize(new StringReader(xml))!;

        // Repeated value elements under one attribute become a list keyed by the attribute's key.
        Assert.Equal(["1", "2"], read.ReportContexts.Single().Attributes["a"]);
    }

    [Fact]
    public void Without_a_database_the_actions_report_that_none_is_available()
    {
        // With database.xml gone no connection is configured. Dispose still works, since
        // File.Delete does not throw for a missing file.
        File.Delete(_databaseXml);

        var findings = ReadBack("job", Path.GetDirectoryName(_harness.WriteFile("app/data.json", "{}"))!).XmlReport.Descendants("finding").ToList();

        // Only two findings come back, so the other actions of the read-back add none here; each
        // finding reports the missing database connection.
        Assert.Equal(2, findings.Count);
        Assert.All(findings, finding => Assert.Contains("without a database connection", finding.Value));
    }

    /// <summary>
    /// Runs the actions that read the job's report, the application's jobs, the job's results and
    /// the application's report contexts into report.xml, seqs.xml, results.xml and contexts.xml,
    /// then deletes the job's report context.
    /// </summary>
    private JobRun ReadBack(string jobId, string application) => _harness.RunJob(_harness.WriteFile("profiles/read.xml", $$$"""
        <profile name="Read back" format="AppBased" version="1.0" is_protected="false">
          <settings>
            <setting name="r_editor_debug">false</setting>
            <setting name="r_module_context_activity"></setting>
            <setting name="r_invoke_item_context_activity"></setting>
            <setting name="r_keep_raw_xml_reports">false</setting>
            <setting name="r_report_copy_to_zip_application">false</setting>
          </settings>
          <severities default_color="Green"><severity level="3" name="error" reportcolor="Red" /></severities>
          <group guid="g1" id="G1" name="Database" enabled="true" visible="true" progress_anchor="0" show_in_summary="true">
            <rule guid="report" id="R1" name="Report" enabled="true" visible="true" progress_anchor="0" severity="3">
              <implementation internal_id="a1">
                <meta name="id">{{{GetReportFromDatabase}}}</meta>
                <param name="job_id">{{{jobId}}}</param>
                <param name="application_name"></param>
                <param name="application_sequence"></param>
                <param name="report_name">Report.xml</param>
                <param name="save_report_to_file">{{{_harness.WorkFolder}}}/report.xml</param>
                <param name="save_report_to_var"></param>
                <param name="save_success_to"></param>
                <param name="save_errors_to"></param>
                <param name="report_errors">true</param>
              </implementation>
            </rule>
            <rule guid="seqs" id="R2" name="Sequences" enabled="true" visible="true" progress_anchor="0" severity="3">
              <implementation internal_id="a2">
                <meta name="id">{{{GetAppSeqsFromDatabase}}}</meta>
                <param name="application_name">app</param>
                <param name="save_results_to_file">{{{_harness.WorkFolder}}}/seqs.xml</param>
                <param name="save_results_to_var"></param>
                <param name="save_success_to"></param>
                <param name="save_errors_to"></param>
                <param name="report_errors">true</param>
              </implementation>
            </rule>
            <rule guid="results" id="R3" name="Results" enabled="true" visible="true" progress_anchor="0" severity="3">
              <implementation internal_id="a3">
                <meta name="id">{{{GetResultsFromDatabase}}}</meta>
                <param name="job_id">{{{jobId}}}</param>
                <param name="save_results_to_file">{{{_harness.WorkFolder}}}/results.xml</param>
                <param name="report_errors">true</param>
              </implementation>
            </rule>
            <rule guid="contexts" id="R4" name="Contexts" enabled="true" visible="true" progress_anchor="0" severity="3">
              <implementation internal_id="a4">
                <meta name="id">{{{GetReportContextsFromDatabase}}}</meta>
                <param name="application_name">app</param>
                <param name="save_result_to">p_contexts</param>
                <param name="report_error">true</param>
              </implementation>
            </rule>
            <rule guid="write" id="R5" name="Write contexts" enabled="true" visible="true" progress_anchor="0" severity="3">
              <implementation internal_id="a5">
                <meta name="id">{{{WriteValueToFile}}}</meta>
                <param name="value">{{p_contexts_}}</param>
                <param name="save_to_file">{{{_harness.WorkFolder}}}/contexts.xml</param>
                <param name="encoding">utf-8</param>
              </implementation>
            </rule>
            <rule guid="delete" id="R6" name="Delete" enabled="true" visible="true" progress_anchor="0" severity="3">
              <implementation internal_id="a6">
                <meta name="id">{{{DeleteReportContextFromDatabase}}}</meta>
                <param name="job_id">{{{jobId}}}</param>
                <param name="report_error">true</param>
              </implementation>
            </rule>
          </group>
        </profile>
        """), application);
}
