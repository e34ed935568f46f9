using System.Net;
using Zalvavia.CoreServices.API.AuthClient.v1;
using Zalvavia.CoreServices.API.Client.v8;
using Zalvavia.docuBridge.ExplorerService.API.Client.Legacy.v1;
using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;
using Zalvavia.docuBridge.InfoBroker.API.Client.Legacy.v4;
using Zalvavia.docuBridge.InfoBroker.API.Legacy.v4;
using Zalvavia.JobManagementServices.API.Client.v5;
using Zalvavia.Workflow.Connector;
using static ZalvaviaServices.Tests.StandInEnvironment;

namespace ZalvaviaServices.Tests;

/// <summary>
/// The product's clients, found through servicehosts.xml and carrying the internal tokens they
/// make, against the stand-in: what one call writes, the next reads back.
/// </summary>
public class ServicesStandInTests
{
    [Fact]
    public async Task JobManagement_JobCreatedFromTemplate_IsReadBackWithItsSettingsProgressAndAudit()
    {
        var user = StandIn.Server.Core.AddUser("jobs-user", "secret");
        StandIn.Server.JobManagement.Templates.Add(new JobTemplateDto { Id = "validate", Name = "Validate", TechnicalName = @"Profiles\validate.xml", IsUserSelectable = true, Categories = [] });
        var client = Client<IJobManagementServicesClient>(user.Id);

        // The "application" entry ends up as the job's Description, and "profile" ends up in
        // Attributes as a one-item list, as the checks below expect.
        var created = await client.JobTemplates_CreateJobFromTemplateAsync("validate", new Dictionary<string, string> { ["application"] = "/data/app-1", ["profile"] = "validate.xml" });
        // The patch sets only the comment and the progress, so the status stays Pending.
        await client.Jobs_PatchJobAsync(created.Id, new JobUpdateDto { Comment = "first run", Progress = new JobProgressDto { Current = 2, Total = 4 } });
        var job = await client.Jobs_GetJobAsync(created.Id, true);

        Assert.Equal("validate", job.JobTypeId);
        Assert.Equal("jobs-user", job.StartedBy);
        Assert.Equal(JobStatusDto.Pending, job.Status);
        Assert.Equal("/data/app-1", job.Description);
        Assert.Equal("first run", job.Comment);
        Assert.Equal(2, job.Progress.Current);
        Assert.Equal(["validate.xml"], job.Attributes["profile"]);
        var audit = await client.AuditTrail_GetAuditTrailAsync(jobId: created.Id);
        // Each call leaves one audit entry, in call order: the create, then the patch.
        Assert.Equal(["JOB_CREATED", "JOB_UPDATED"], audit.Select(entry => entry.EventCode));
        // Every entry carries the seeded user's id, which shows that the token made for that user
        // reached the service.
        Assert.All(audit, entry => Assert.Equal(user.Id, entry.UserId));
    }

    [Fact]
    public async Task JobManagement_UnknownJob_IsNotFound()
    {
        var client = Client<IJobManagementServicesClient>(StandIn.Server.Core.AddUser("jobs-user-2", "secret").Id);

        // The type name is written out in full because several imported client namespaces each
        // define their own ApiException.
        var exception = await Assert.ThrowsAsync<Zalvavia.JobManagementServices.API.Client.v5.ApiException<ProblemDetails>>(() => client.Jobs_AbortJobAsync("no-such-job"));

        Assert.Equal(404, exception.StatusCode);
        Assert.Contains("no-such-job", exception.Result.Title);
    }

    [Fact]
    public async Task CoreServices_GetUser_ReadsTheUserWithItsGroups()
    {
        var group = StandIn.Server.Core.AddGroup("Reviewers");
        var reviewer = StandIn.Server.Core.AddUser("reviewer", "secret", "reviewer@example.com", group);
        var caller = StandIn.Server.Core.AddUser("caller", "secret");

        // The caller reads a different user's record, so the result shows the reviewer and not the
        // caller's own record.
        var user = await Client<ICoreServicesClient>(caller.Id).Users_GetAsync(reviewer.Id);

        Assert.Equal("reviewer", user.Name);
        Assert.Equal("reviewer@example.com", user.Email);
        Assert.Equal(["Reviewers"], user.Groups.Select(g => g.Name));
    }

    [Fact]
    public async Task PasswordLogin_WrongPasswordIsRefused_AndALoggedOutSessionIsNoLongerAccepted()
    {
        StandIn.Server.Core.AddUser("login-user", "right");
        // The container keeps the session cookie set by login and sends it with every later
        // request on this HttpClient. This replaces the token that system clients carry.
        var cookies = new CookieContainer();
        using var http = new HttpClient(new HttpClientHandler { CookieContainer = cookies }) { BaseAddress = StandIn.BaseAddress };
        var auth = new AuthenticationServicesClient(http);

        // A wrong password gives 412 with a PreconditionFaultDto in the body, not 401.
        var refused = await Assert.ThrowsAsync<Zalvavia.CoreServices.API.AuthClient.v1.ApiException<PreconditionFaultDto>>(() => auth.BasicAuth_LoginAsync(new PasswordLoginDto { UserName = "login-user", Password = "wrong" }));
        Assert.Equal(412, refused.StatusCode);
        Assert.Contains("password", refused.Result.Message);

        await auth.BasicAuth_LoginAsync(new PasswordLoginDto { UserName = "login-user", Password = "right" });
        var names = await new CoreServicesClient(http).Translations_GetResourceNamesAsync();
        Assert.NotNull(names);
        await auth.Session_LogoutAsync();
        // The same cookie is sent again after logout and is now refused with 401.
        var closed = await Assert.ThrowsAsync<Zalvavia.CoreServices.API.Client.v8.ApiException>(() => new CoreServicesClient(http).Translations_GetResourceNamesAsync());
        Assert.Equal(401, closed.StatusCode);
    }

    [Fact]
    public void DocuBridge_CreatedDocument_GivesBackItsContent_IsFoundByAttribute_AndIsDeleted()
    {
        var userId = StandIn.Server.Core.AddUser("docubridge-user", "secret").Id;
        var explore = Client<IExplore>(userId);
        // Arbitrary bytes, checked byte for byte after download and against the object's stored
        // Size.
        var content = new byte[] { 37, 80, 68, 70, 45, 49, 46, 55 };

        // Create returns ids keyed by CreateResultEnum. The test uses the document id and the
        // object id from it.
        var ids = explore.Create(CreateOptions.SetCurrentVersion, new DocumentDTO { Description = "Cover letter", Attributes = [] }, new VersionDTO { VersionNo = "1", Attributes = [] },
            new SimpleObjectDTO { RefFile = "/local/cover.pdf", IsVisible = true, Attributes = [] });
        var created = (SimpleObjectDTO)explore.Get([ids[CreateResultEnum.Object]]).Single();
        // Uploads under the RefFile that the server gave back for the new object, not under the
        // local path passed to Create.
        Client<IFileTransfer>(userId).UploadFile(new FileTransferMessageDTO { FileLocation = FileLocationTypeEnumDTO.MainStorage, ReferencedFile = created.RefFile, UserId = "0", FileByteStream = new MemoryStream(content) });
        // Runs after the upload, and the Size read later has to equal the content length.
        Client<IAccess>(userId).UpdateContentProperties(created.Id);
        // Tags the document, not the object, with "APP-1", so the attribute search below finds the
        // document.
        explore.SetAttribute(ids[CreateResultEnum.Document], "XAF", new object[] { "APP-1" }, false);

        // Returns a file reference that DownloadFile takes.
        var refFile = Client<IAccess>(userId).GetDocumentContent(ids[CreateResultEnum.Document], true, false, false);
        using (var download = Client<IFileTransfer>(userId).DownloadFile(refFile))
        using (var copy = new MemoryStream())
        {
            download.CopyTo(copy);
            Assert.Equal(content, copy.ToArray());
        }
        Assert.Equal(content.Length, ((SimpleObjectDTO)explore.Get([created.Id]).Single()).Size);
        // CriteriaString turns the condition into the query string that Search takes.
        var criteria = new SearchCriteria { Condition = new SearchAttributeCondition { Key = "XAF", Operator = SearchAttributeConditionOperator.Equal, Value = "APP-1" } }.CriteriaString;
        var found = explore.Search(criteria, null).Items.OfType<DocumentDTO>().Single();
        Assert.Equal("Cover letter", found.Description);
        Assert.Equal([created.Id], found.Versions.Single().InfoObjects.Select(o => o.Id));

        var deleted = explore.Delete([ids[CreateResultEnum.Document]], false).Single();

        // Deleting the document also removes its one version and its one object.
        Assert.Equal((1, 1, 1), (deleted.DocumentCount, deleted.VersionCount, deleted.ObjectCount));
        Assert.Empty(explore.Get([ids[CreateResultEnum.Document], created.Id]));
        // Once the document is deleted, its stored content can no longer be downloaded.
        Assert.Throws<Zalvavia.docuBridge.ApiException>(() => Client<IFileTransfer>(userId).DownloadFile(refFile));
    }
}
