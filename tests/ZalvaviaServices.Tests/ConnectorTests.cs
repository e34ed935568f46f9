/*
 * Drives a connection against a service environment shared by the tests. Each test adds a user
 * with password pw, gets a token through the service client and builds the connection from the
 * provider's options, its logger and that token. Provider and ServiceClient are static, so one
 * container and one client serve every test in the class. The tests cover importing a document,
 * setting attributes, reading content, search and deletion, importing a submission from a pool,
 * and making new versions and copies.
 */
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Zalvavia.Api.Hosting;
using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;
using Zalvavia.Workflow.Connector;
using Zalvavia.Workflow.Connector.DataTypes;
using static ZalvaviaServices.Tests.StandInEnvironment;

namespace ZalvaviaServices.Tests;

/// <summary>
/// The connector as the docuBridge extension uses it in user mode: password login against the
/// Foundation URL, then the connection's own calls on the clients that login made.
/// </summary>
public class ConnectorTests
{
    /// <summary>
    /// Built once, on first use of the class, and shared by every test.
    /// </summary>
    private static readonly ServiceProvider Provider = CreateProvider();
    private static readonly IZalvaviaServiceClient ServiceClient = Provider.GetRequiredService<IZalvaviaServiceClient>();

    [Fact]
    public void UserLogin_ChecksInFindsReadsAndDeletesADocument_AndAWrongPasswordFails()
    {
        // Distinct user names keep each test's user apart on the shared server.
        var connection = Connect("connector-user");
        var work = Directory.CreateTempSubdirectory("zalvavia-connector-test-").FullName;
        File.WriteAllText(Path.Combine(work, "letter.txt"), "hello");

        connection.CheckConnection();
        // The returned ids are used by position: ids[0] for attributes, relations, search and
        // deletion, ids[2] for content and copying.
        var ids = connection.ImportSingleDocument(Path.Combine(work, "letter.txt"), true, "", "1", "Letter");
        connection.SetAttribute(ids[0], "XAF", new object[] { "APP-9" }, false);
        // The target is given without an extension, and the file appears as copy.txt, with the
        // extension of the imported letter.
        connection.GetContent(ids[2], Path.Combine(work, "copy"), true);

        Assert.Equal("hello", File.ReadAllText(Path.Combine(work, "copy.txt")));
        // The lookup succeeds with lowercase app-9 although the attribute was set as APP-9; the
        // check after deletion uses uppercase.
        Assert.Equal(ids[0], connection.GetRelatedApplications("app-9").Single().Id);
        // The criteria object is turned into its string form, here matching attribute 1ID against
        // the first id.
        Assert.Equal("Letter", connection.Search(new SearchCriteria { Condition = new SearchAttributeCondition { Key = "1ID", Value = ids[0] } }.CriteriaString).Single().Description);
        // Delete returns three values, each 1 here.
        Assert.Equal([1, 1, 1], connection.Delete(ids[0]));
        Assert.Empty(connection.GetRelatedApplications("APP-9"));
        // A wrong password from the service client surfaces as a plain Exception carrying the
        // server's message.
        var refused = Assert.Throws<Exception>(() => ServiceClient.GetToken("connector-user", "wrong", StandIn.BaseAddress.AbsoluteUri));
        Assert.Contains("Invalid user name or password", refused.Message);
        Directory.Delete(work, true);
    }

    [Fact]
    public void Import_SequenceOfAnApplicationInThePool_BecomesAFolderOfTheApplication()
    {
        var connection = Connect("import-user");
        var pool = Directory.CreateTempSubdirectory("zalvavia-import-pool-").FullName;
        // The pool holds app-7/0000/index.xml with an empty ectd root declaring dtd-version 3.2,
        // which the preview reports as format and version.
        Directory.CreateDirectory(Path.Combine(pool, "app-7", "0000"));
        File.WriteAllText(Path.Combine(pool, "app-7", "0000", "index.xml"), """<ectd:ectd xmlns:ectd="http://www.ich.org/ectd" dtd-version="3.2"/>""");
        // Registering the pool on the server lets GetPools find it by its path.
        StandIn.Server.SubmissionImport.Pools.Add(new() { Name = "import-pool", Path = pool, Type = Zalvavia.docuBridge.SubmissionService.API.Legacy.v1.PoolTypeDto.Import });

        // GetImportLocationInfo for app-7 yields exactly one index file, whose pool-relative path
        // feeds the preview.
        var indexFile = connection.GetImportLocationInfo(connection.GetPools(PoolType.Import).Single(p => p.Path == pool).Name, "app-7", true).Single();
        var preview = connection.GetSubmissionImportPreview("import-pool", [indexFile.Path]).Single();
        // The preview's path and attribute presets are passed on unchanged and the sequence is set
        // as current version; the call returns a job id.
        var jobId = connection.ImportSubmissions("import-pool", null, [new ImportSubmission { Path = preview.Path, AttributePresets = preview.AttributePresets, SetAsCurrentVersion = true }]);

        Assert.Equal(("app-7/0000/index.xml", "ectd", "0000", "3.2"), (indexFile.Path, indexFile.Format, preview.EnforceVersionNo, preview.GeneralVersion));
        var folder = connection.GetRelatedSequences("app-7", "0000").Single();
        // The job result's folderIds lists exactly the folder found for sequence 0000.
        Assert.Equal([folder.Id], connection.GetJobResults(jobId)["folderIds"]);
        // The job status is read through a job management client that the connection resolves.
        Assert.Equal("Completed", connection.Get<Zalvavia.Workflow.Engine.ExtensionContracts.v1.IJobManagementServicesClient>().GetJob(jobId)["_status"]);
        Directory.Delete(pool, true);
    }

    [Fact]
    public void New_versions_of_a_document_without_a_number_or_copied_as_plan_are_made()
    {
        var connection = Connect("version-user");
        var file = Path.Combine(Directory.CreateTempSubdirectory("zalvavia-version-test-").FullName, "letter.txt");
        File.WriteAllText(file, "hello");
        var ids = connection.ImportSingleDocument(file, true, "", "1", "Letter");

        // The new version is added for ids[0] and ids[1], and the first returned id equals the
        // original first id.
        var added = connection.AddSingleDocumentAsNewVersion(file, ids[0], ids[1], false, null);
        // Copying ids[2] yields a different id.
        var copied = connection.Copy(ids[2], "3", "", "", false, true, true);

        Assert.Equal(ids[0], added[0]);
        Assert.NotEqual(ids[2], copied);
        Directory.Delete(Path.GetDirectoryName(file)!, true);
    }

    private static DocuBridgeConnection Connect(string user)
    {
        // Every user gets password pw, which the token request below repeats.
        StandIn.Server.Core.AddUser(user, "pw");
        return new DocuBridgeConnection(ServiceClient, Provider.GetRequiredService<IOptions<ExternalHostNameOptions>>(), Provider.GetRequiredService<IOptions<System.Configuration.ConnectionStringSettings>>(),
            Provider.GetRequiredService<ILogger<DocuBridgeConnection>>(), ServiceClient.GetToken(user, "pw", StandIn.BaseAddress.AbsoluteUri));
    }

    /// <summary>
    /// Registers logging, the connector clients and the service client; the options and logger the
    /// connection needs are resolved from this provider.
    /// </summary>
    private static ServiceProvider CreateProvider()
    {
        var services = new ServiceCollection();
        services.AddLogging();
        services.ConfigureZalvaviaConnectorClients();
        services.AddSingleton<IZalvaviaServiceClient, ZalvaviaServiceClient>();
        return services.BuildServiceProvider();
    }
}
