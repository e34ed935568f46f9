/*
 * Checks the database submission cache end to end on PostgreSQL. The constructor drops and
 * recreates the cache schema, writes region settings under a temporary root, and writes sequences
 * 1 and 2 of application 123456. It also builds engine and configuration doubles with Answering
 * that serve only the members the cache calls. Most tests persist sequence 1 with cache type
 * database, then open a new cache scoped to sequence 2 and read back what it holds. Answering
 * routes every interface call to one function of the member name and arguments.
 */
using System.Configuration;
using System.Reflection;
using Microsoft.Extensions.Logging.Abstractions;
using Zalvavia.Data;
using Zalvavia.Data.Tests;
using Zalvavia.Workflow.Connector;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Configuration;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache;
using Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache.Models;

namespace Zalvavia.WorkflowExtension.VALMEMEX.Tests;

/// <summary>
/// The database submission cache on a private PostgreSQL server: an application of two eCTD 4.0
/// sequences is written by the test; sequence 1 is persisted, then sequence 2 is validated
/// against what the database holds.
/// </summary>
public sealed class DatabaseSubmissionCacheTests : IClassFixture<PostgresServer>, IDisposable
{
    /// <summary>
    /// Passed as the first argument of SetApplicationScope unless a test gives another rule.
    /// </summary>
    private const string OverwriteSequenceBasedOn = "ApplicationIdExtension,ApplicationCode,SequenceNumber";

    private readonly ConnectionStringSettings _connectionString;
    // With capitals: the cache keeps the case of submission unit paths.
    private readonly string _root = Path.Combine(Path.GetTempPath(), "Valmemex-" + Guid.NewGuid().ToString("N"));
    private readonly string _application;
    private readonly Dictionary<string, object> _variables = new();
    private readonly IWorkflowEngine _engine;

    public DatabaseSubmissionCacheTests(PostgresServer server)
    {
        _connectionString = server.ConnectionString;
        // xUnit runs the constructor before each test, so dropping the schema with CASCADE and
        // recreating it gives every test empty tables.
        using (var connector = new DbConnector(_connectionString))
            connector.ExecuteCommand("DROP SCHEMA IF EXISTS evalidator_submission_cache CASCADE");
        DatabaseSubmissionCache.CreateSchema(_connectionString);

        // The settings file goes in config/DTD, under the folder the configuration double returns
        // as its config path.
        File.WriteAllText(Directory.CreateDirectory(Path.Combine(_root, "config", "DTD")).FullName + "/eCTD4_settings.xml", EctdApplication.RegionSettings);
        _application = Path.Combine(_root, "123456");
        // The cache gets its connection through this engine variable.
        _variables["r_submission_cache_db_connection_string_settings"] = _connectionString;
        // Property getters reach the proxy as methods named get_ plus the property name. Any other
        // member throws, so an unexpected call fails the test.
        var config = Answering.Create<IConfiguration>((name, _) => name == "get_ConfigPath" ? Path.Combine(_root, "config") : throw new NotSupportedException(name));
        _engine = Answering.Create<IWorkflowEngine>((name, args) => name switch
        {
            "GetVariable" => _variables.TryGetValue((string)args[0]!, out var value) ? value : args[1],
            "get_Config" => config,
            _ => throw new NotSupportedException(name)
        });
        EctdApplication.WriteSequence(_application, 1, "First title");
        EctdApplication.WriteSequence(_application, 2, "Second title");
    }

    [Fact]
    public void PersistsSequenceOneAndValidatesSequenceTwoAgainstTheDatabase()
    {
        PersistSequenceOne();

        // The file changes but its checksum file does not: the cache keeps what it persisted.
        EctdApplication.WriteSequence(_application, 1, "Changed title", keepChecksum: true);
        using (var cache = CreateCache("database"))
        {
            SetScope(cache, 2);

            // Only sequence 1 lies before the scoped sequence 2, so one unit is read back,
            // carrying a database id.
            var unit = Assert.Single(cache.GetSubmissionUnits());
            Assert.Equal("1", unit.SequenceNumber);
            Assert.True(unit.Id > 0);
            Assert.Equal("First title", cache.GetDocument("doc-1")!.DocumentTitle);
            var contextOfUse = Assert.Single(cache.GetContextOfUses());
            Assert.Equal(("k1", "ks"), (contextOfUse.Keywords.Single().Code, contextOfUse.Keywords.Single().CodeSystem));
            Assert.Equal("1000", cache.GetContextOfUse("cou-1", true)!.PriorityNumber);
            Assert.Equal("kv", cache.GetKeyword("ks", "k1")!.ValueDisplayNameValue);
            // The context of use refers back to that unit through SubmissionUnitIdFk.
            Assert.Equal(unit.Id, cache.GetSubmissionUnit(contextOfUse.SubmissionUnitIdFk)!.Id);
        }
    }

    [Fact]
    public void ResetApplicationReplacesTheCachedSequenceWithTheFiles()
    {
        PersistSequenceOne();

        EctdApplication.WriteSequence(_application, 1, "Changed title", keepChecksum: true);
        // The reset cache type rereads sequence 1 from its files, so the changed title shows even
        // though the checksum is unchanged.
        using (var cache = CreateCache("database_reset_application"))
        {
            SetScope(cache, 2);
            Assert.Equal("Changed title", cache.GetDocument("doc-1")!.DocumentTitle);
        }

        // A plain database cache opened afterwards sees the changed title and still only one unit.
        // The reset therefore replaced the stored sequence instead of adding a second one.
        using (var cache = CreateCache("database"))
        {
            SetScope(cache, 2);
            Assert.Equal("Changed title", cache.GetDocument("doc-1")!.DocumentTitle);
            Assert.Single(cache.GetAllSubmissionUnits());
        }
    }

    [Fact]
    public void DropsACachedSequenceWhoseFilesAreGone()
    {
        PersistSequenceOne();

        // Once its folder is gone, sequence 1 disappears from the scoped list, from the stored
        // list and from the document lookup.
        Directory.Delete(Path.Combine(_application, "1"), true);
        using (var cache = CreateCache("database"))
        {
            SetScope(cache, 2);
            Assert.Empty(cache.GetSubmissionUnits());
            Assert.Empty(cache.GetAllSubmissionUnits());
            Assert.Null(cache.GetDocument("doc-1"));
        }
    }

    [Fact]
    public void PersistsASequenceAgainWithAPathRuleAndNoAlternativeRoot()
    {
        using var cache = CreateCache("database");
        SetScope(cache, 1, "SequenceNumber,Path");
        cache.PersistCurrentSubmissionUnit();
        // Persisting the same sequence a second time under SequenceNumber,Path still leaves one
        // stored unit.
        cache.PersistCurrentSubmissionUnit();

        Assert.Single(cache.GetAllSubmissionUnits());
    }

    public void Dispose()
    {
        Directory.Delete(_root, true);
    }

    private void PersistSequenceOne()
    {
        using var cache = CreateCache("database");
        SetScope(cache, 1);
        cache.PersistCurrentSubmissionUnit();
        Assert.Single(cache.GetAllSubmissionUnits());
    }

    private DatabaseSubmissionCache CreateCache(string cacheType)
    {
        // The cache type must be set before construction; the cache reads it through the engine
        // double.
        _variables["r_submission_cache"] = cacheType;
        return new DatabaseSubmissionCache(new ConnectionManagerNoFoundation(), new SubmissionCacheConfiguration(_engine), _engine, NullLogger<DatabaseSubmissionCache>.Instance);
    }

    private void SetScope(DatabaseSubmissionCache cache, int sequence, string overwriteSequenceBasedOn = OverwriteSequenceBasedOn)
    {
        // Scopes the cache to the submissionunit.xml of the given sequence folder, using the US
        // region settings read from the config root.
        var unit = new SubmissionUnit(_engine, new SubmissionCacheConfiguration(_engine).GetRegionSettings("US"), "123456", "nda", "app-root", "sub-root", null,
                                      Path.Combine(_application, sequence.ToString(), "submissionunit.xml"));
        cache.SetApplicationScope(overwriteSequenceBasedOn, false, false, unit, _application, null, "sub-root", null);
    }
}

/// <summary>
/// A contract double whose calls are answered by one function of the member name and arguments.
/// </summary>
public class Answering : DispatchProxy
{
    /// <summary>
    /// Set by Create right after the proxy is built; it is null until then.
    /// </summary>
    private Func<string, object?[], object?> _answer = null!;

    public static T Create<T>(Func<string, object?[], object?> answer)
    {
        // DispatchProxy.Create returns an instance of a generated class that derives from
        // Answering and implements T, so the cast back to Answering reaches its field.
        var proxy = DispatchProxy.Create<T, Answering>();
        ((Answering)(object)proxy!)._answer = answer;
        return proxy;
    }

    protected override object? Invoke(MethodInfo? targetMethod, object?[]? args)
    {
        // A call with no arguments can arrive with args null, so the answer always receives an
        // array.
        return _answer(targetMethod!.Name, args ?? []);
    }
}
