/*
 * Runs the JobHandling extension's actions inside a running job and checks their results through
 * variables written to an out file and through the job management client. The first test starts a
 * job from a template, sets and reads progress, a setting and a comment, finds the job, aborts it
 * and reads its audit trail. The second test makes the service fail and expects false success
 * flags, an error text and a finding. A template named "validate" is registered once on the shared
 * server before any test runs.
 */
using System.Xml.Linq;
using Xunit;
using Zalvavia.JobManagementServices.API.Client.v5;
using Zalvavia.Testing;
using Zalvavia.Workflow.Engine.Testing;
using Zalvavia.Workflow.Engine.Tests;
using static Zalvavia.WorkflowExtensions.Tests.GeneralTests;

namespace Zalvavia.WorkflowExtensions.Tests;

public class JobHandlingTests : IDisposable
{
    // The JobHandling extension's action ids (its ActionIds).
    private const string StartJob = "420e82ef-382f-4cab-a1ed-ccf10f18c033", UpdateJobProgress = "46eea4ec-81f9-4d46-961f-f1fd81436f17",
        GetJobProgress = "ef2b33d5-61aa-4448-a65e-61f506df9d3c", UpdateJobSetting = "7ab8727e-fdb2-427f-ba37-14b2dd5301a5", GetJobSetting = "2192e9bb-07bd-4277-aa94-77b1165ae5a7",
        SearchJob = "2feb1855-44a6-4a41-b98a-e00e8c1bf26e", SetJobComment = "3c4c600c-2c95-4879-a404-d88cfab129b5", AbortJob = "31bd87d4-2a04-4784-98a8-c8bf746cc690",
        GetAuditTrailRecords = "6b80341a-b244-4d3a-a965-32a6cae49430";

    private static readonly ServicesStandIn StandIn = SharedStandIn.Instance;
    private readonly EngineHarness _harness = TestConfiguration.CreateHarness();

    /// <summary>
    /// A static constructor runs once per type, so the template is added once even though xUnit
    /// creates a new instance for each test.
    /// </summary>
    static JobHandlingTests() => StandIn.Server.JobManagement.Templates.Add(new JobTemplateDto
        { Id = "validate", Name = "Validate", TechnicalName = @"Profiles\Checks\Validate.xml", IsUserSelectable = true, Categories = [] });

    public void Dispose() => _harness.Dispose();

    [Fact]
    public void Job_starts_a_job_from_its_template_updates_searches_comments_aborts_it_and_reads_the_audit_trail()
    {
        // The "N" format gives 32 hex digits without hyphens, so the pending-job search by this
        // description finds only the job this run starts, and the count is 1.
        var application = "/data/app-" + Guid.NewGuid().ToString("N");
        // The job that runs the profile, as JobManagementServices starts it.
        var running = _harness.CreateEngine().GetJobManagementServicesClient(0).AddJob(new() { ["profile"] = "validate.xml", ["application"] = "/data/running" });

        // "/r_job_id:" + running makes the profile run as that job, and the started job records it
        // as r_parent_job_id. Progress "40;60" with message_is_text false reads back as two
        // percentages; text alone reads back with -1.00 %.
        var run = _harness.RunJob(_harness.WriteFile("profiles/job.xml", Profile(
            Rule("start", StartJob, ("job__profile", "checks/validate.xml"), ("job__name_or_application_path", application), ("job_comment", "nightly"),
                ("var_save_jobid_to", "p_job"), ("var_save_success_to", "p_started")),
            Rule("progress", UpdateJobProgress, ("progress_message", "40;60"), ("message_is_text", "false"), ("save_success_to", "p_progress_set")),
            Rule("read_progress", GetJobProgress, ("save_to", "p_progress")),
            Rule("progress_text", UpdateJobProgress, ("progress_message", "Checking")),
            Rule("read_text", GetJobProgress, ("save_to", "p_text")),
            Rule("setting", UpdateJobSetting, ("job_id", "{{p_job}}"), ("key", "region"), ("value", "EU")),
            Rule("read_setting", GetJobSetting, ("job_id", "{{p_job}}"), ("key", "region"), ("save_to", "p_region")),
            Rule("comment", SetJobComment, ("job_id", "{{p_job}}"), ("text", "checked")),
            Rule("search", SearchJob, ("job_description_comment", application), ("job_status", "pending"), ("save_jobids_to_var", "p_found"), ("save_job_count_to_var", "p_count")),
            Rule("abort", AbortJob, ("job_id", "{{p_job}}"), ("save_success_to", "p_aborted")),
            Rule("audit", GetAuditTrailRecords, ("job_id", "{{p_job}}"), ("save_details_to_var", "p_audit")),
            WriteOut(_harness, "{{p_job}}|{{p_started}}|{{p_progress_set}}|{{p_progress}}|{{p_text}}|{{p_region}}|{{p_found}}|{{p_count}}|{{p_aborted}}|{{p_audit}}"))),
            Directory.CreateDirectory(Path.Combine(_harness.WorkFolder, "app")).FullName, "/r_job_id:" + running);

        Assert.True(run.Completed, run.Output);
        // The limit of ten parts keeps the audit XML, written last, whole even if it contains '|'.
        var values = ReadOut(_harness).Split('|', 10);
        var jobId = values[0];
        // values[1..9] hold the eight results between the job id and the audit. The search result
        // equals the job id itself.
        Assert.Equal(["true", "true", "40.00 %;;60.00 %;;", "-1.00 %;Checking;", "EU", jobId, "1", "true"], values[1..9]);
        var audit = XElement.Parse(values[9]).Elements("record").ToArray();
        // The codes follow the order of the calls: start, setting, comment, abort.
        Assert.Equal(["JOB_CREATED", "JOB_ATTRIBUTES_UPDATED", "JOB_UPDATED", "JOB_ABORTED"], audit.Select(r => (string?)r.Element("code")));
        Assert.All(audit, record => Assert.Equal(jobId, (string?)record.Element("jobid")));
        // The started job is read back through a fresh engine's client to see the comment, parent
        // and status the actions left.
        var started = _harness.CreateEngine().GetJobManagementServicesClient(0).GetJob(jobId);
        Assert.Equal((running, "checked", "Aborted"), (started["r_parent_job_id"], started["_comment"], started["_status"]));
        // No findings are expected when every call succeeds.
        Assert.Empty(run.XmlReport.Descendants("finding"));
    }

    [Fact]
    public void Unknown_job_or_profile_fails_the_action_with_the_service_error()
    {
        var (_, report) = Run(_harness,
            Rule("start", StartJob, ("job__profile", "no-such-profile.xml"), ("job__name_or_application_path", "/data/app"), ("var_save_success_to", "p_started"), ("var_save_error_to", "p_start_error")),
            Rule("abort", AbortJob, ("job_id", "no-such-job"), ("report_finding", "true"), ("save_success_to", "p_aborted")),
            Rule("read_progress", GetJobProgress, ("job_id", "no-such-job"), ("save_to", "p_progress"), ("save_success_to", "p_read")),
            WriteOut(_harness, "{{p_started}}|{{p_start_error}}|{{p_aborted}}|{{p_read}}"));

        var values = ReadOut(_harness).Split('|');
        // The start, abort and progress-read success flags are compared without case.
        Assert.All(new[] { values[0], values[2], values[3] }, success => Assert.Equal("false", success, ignoreCase: true));
        Assert.Contains("Unable to find profile with name 'no-such-profile.xml'", values[1]);
        // Abort sets report_finding, so its single finding carries the service's 404. The progress
        // read fails only through its flag.
        Assert.Contains("404", Assert.Single(Findings(report, "abort")));
    }
}
