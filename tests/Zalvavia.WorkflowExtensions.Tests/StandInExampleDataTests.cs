using System.Xml.Linq;
using Xunit;
using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;
using Zalvavia.Testing;
using Zalvavia.Workflow.Engine.Testing;
using Zalvavia.Workflow.Engine.Tests;
using static Zalvavia.WorkflowExtensions.Tests.GeneralTests;

namespace Zalvavia.WorkflowExtensions.Tests;

/// <summary>
/// The services stand-in started with its example data file (stubs/ZalvaviaServices/example-data.json)
/// and the settings shipped beside it, as the README has a user start it: a job of the docuBridge,
/// JobHandling and WebAccess extensions uses the data's user, job template and validation session.
/// </summary>
public sealed class StandInExampleDataTests : IDisposable
{
    /// <summary>
    /// Activity identifiers passed to Rule after each rule id. StartJob is used twice, once to
    /// start a job and once to schedule one.
    /// </summary>
    private const string CheckInFile = "ab36df8e-788f-48e3-bbcb-63061761a765", SetAttribute = "741d5e0f-48b3-4437-bbdc-0c607e90986c",
        Search = "4142aa54-cf17-4d86-b334-30d52832f2f8", StartJob = "420e82ef-382f-4cab-a1ed-ccf10f18c033",
        GetScheduledJobs = "f9d1b273-2d03-4769-a4d4-6c6d991a5d5f", CustomForm = "485e982c-622f-499d-a8f5-393a97a65b7a";

    private readonly ServicesStandIn _standIn = SharedStandIn.Instance;
    private readonly EngineHarness _harness = TestConfiguration.CreateHarness();

    public void Dispose() => _harness.Dispose();

    [Fact]
    public void Job_logs_in_checks_in_and_searches_starts_and_schedules_jobs_and_reads_the_session_form()
    {
        var application = "APP-" + Guid.NewGuid().ToString("N");
        // The search criteria look for documents whose XAF attribute equals this run's application
        // value, and are serialized to the text form that the search rule takes. After the set
        // rule, exactly one document matches, so p_count is expected to be "1".
        var criteria = new SearchCriteria { Condition = new SearchAttributeCondition { Key = "XAF", Operator = SearchAttributeConditionOperator.Equal, Value = application } }.CriteriaString;
        (string, string)[] login = [("docubridge_user", "demo"), ("docubridge_password", "demo"), ("docubridge_user_mode_connection", "true"), ("foundation_url", _standIn.BaseAddress.AbsoluteUri)];
        (string, string)[] job = [("job__profile", "validation/validate ectd.xml"), ("job__name_or_application_path", "/srv/zalvavia/submissions/" + application), ("job_run_as_user", "demo")];

        // WriteFile returns the path it wrote, so the letter's path goes straight into file_path.
        // The "schedule" rule differs from "start" only by job_schedule, and it saves a job id
        // instead of a success flag.
        var run = _harness.RunJob(_harness.WriteFile("profiles/job.xml", Profile(
            Rule("checkin", CheckInFile, [.. login, ("file_path", _harness.WriteFile("letter.txt", "hello")), ("description", "Letter"), ("save_document_id_to", "p_doc")]),
            Rule("set", SetAttribute, [.. login, ("dvo_id", "{{p_doc}}"), ("attribute_key", "XAF"), ("attribute_values", application), ("concat_string", ",")]),
            Rule("search", Search, [.. login, ("search_criteria_text", criteria), ("save_result_count_to", "p_count")]),
            Rule("start", StartJob, [.. job, ("var_save_success_to", "p_started")]),
            Rule("schedule", StartJob, [.. job, ("job_schedule", "0 0 2 * * ?"), ("var_save_jobid_to", "p_scheduled")]),
            Rule("schedules", GetScheduledJobs, ("save_details_to_var", "p_schedules")),
            Rule("form", CustomForm, ("separator", ";")),
            WriteOut(_harness, "{{p_count}}|{{p_started}}|{{p_scheduled}}|{{p_country}}|{{p_dossier}}|{{p_schedules}}"))),
            Directory.CreateDirectory(Path.Combine(_harness.WorkFolder, "app")).FullName, "/r_session_id:example-session");

        // Output is the assertion message, so a failed run shows the engine's log.
        Assert.True(run.Completed, run.Output);
        // The limit of 6 parts keeps any '|' inside the last field, the schedule XML, in values[5]
        // instead of splitting it further.
        var values = ReadOut(_harness).Split('|', 6);
        // Checks, in order, the search count, the start flag, and the two values the form rule is
        // expected to set. The form's two country values come back joined by the ";" separator
        // given to that rule.
        Assert.Equal(["1", "true", "DE;FR", "D-17"], new[] { values[0], values[1], values[3], values[4] });
        // values[2] is the id the scheduling rule saved. It has to appear as the id attribute of
        // one schedule element in the XML listed by GetScheduledJobs.
        Assert.Contains(XElement.Parse(values[5]).Elements("schedule"), schedule => (string?)schedule.Attribute("id") == values[2]);
    }
}
