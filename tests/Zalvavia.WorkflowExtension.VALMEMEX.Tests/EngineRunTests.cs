using System.Xml.Linq;
using Zalvavia.Data;
using Zalvavia.Data.Tests;
using Zalvavia.Testing;
using Zalvavia.Workflow.Engine.Testing;
using Zalvavia.Workflow.Engine.Tests;
using Zalvavia.Workflow.Extension.VALMEMEX;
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
    // With capitals: the engine and the cache keep the case of application paths.
    private readonly string _application = Path.Combine(Path.GetTempPath(), "Valmemex-" + Guid.NewGuid().ToString("N"), "123456");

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
        var rules = EctdApplication.Rule(ReferencedDocumentsCheck, ActionIds.CheckReferencedDocumentIdentifiersDefined) + EctdApplication.Rule("persist", ActionIds.PersistCurrentApplicationSequence);
        var findings = EctdApplication.Findings(harness.RunJob(harness.WriteFile("profiles/valmemex.xml", EctdApplication.Profile(cacheType, sequence, cvFolder, rules)), _application));
        Assert.Empty(findings["persist"]);
        return findings[ReferencedDocumentsCheck];
    }
}
