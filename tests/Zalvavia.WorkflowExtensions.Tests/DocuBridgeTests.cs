/*
 * Drives the document-repository actions against a services instance shared across tests. It
 * checks in, tags, searches, reads and deletes a document, imports an eCTD application and reads a
 * study's current view, and fails a login. Every rule goes through DbRule, which adds the login
 * parameters and the service address. The service keeps its state between tests, so each test
 * makes its attribute value or pool name unique with a new Guid.
 */
using System.Xml.Linq;
using Xunit;
using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;
using Zalvavia.docuBridge.SubmissionService.API.Legacy.v1;
using Zalvavia.Testing;
using Zalvavia.Workflow.Engine.Testing;
using Zalvavia.Workflow.Engine.Tests;
using static Zalvavia.WorkflowExtensions.Tests.GeneralTests;

namespace Zalvavia.WorkflowExtensions.Tests;

public class DocuBridgeTests : IDisposable
{
    // The docuBridge extension's action ids (its ActionIds).
    private const string CheckInFile = "ab36df8e-788f-48e3-bbcb-63061761a765", SetAttribute = "741d5e0f-48b3-4437-bbdc-0c607e90986c", GetAttribute = "959f053f-eb62-4a8f-81ab-993f4cc3d05f",
        Search = "4142aa54-cf17-4d86-b334-30d52832f2f8", GetContent = "b42d4e33-041c-4e74-a361-79ca2e62a0cb", Delete = "4772f90c-8107-4de3-a561-1d0355bd827e",
        Import = "fee6a2d3-3185-4f16-b33d-0e74ddb19890", GetCurrentView = "5f9ba025-0272-446f-9fdf-34b52b9484c7";

    private const string BaStudies = "m5-clinical-study-reports/m5-3-clinical-study-reports/m5-3-1-reports-of-biopharmaceutic-studies/m5-3-1-1-bioavailability-study-reports";

    /// <summary>
    /// Shared and not created per test, so what a test adds to it stays there.
    /// </summary>
    private static readonly ServicesStandIn StandIn = SharedStandIn.Instance;
    private readonly EngineHarness _harness = TestConfiguration.CreateHarness();

    /// <summary>
    /// Runs once, before the class is first used, so the user exists for every test's login.
    /// </summary>
    static DocuBridgeTests() => StandIn.Server.Core.AddUser("db-user", "secret");

    public void Dispose() => _harness.Dispose();

    /// <summary>A docuBridge rule logging in as db-user (user mode; the password in clear text, as Decrypt passes it without a certificate).</summary>
    private static XElement DbRule(string guid, string actionId, string password, params (string Name, string Value)[] parameters)
        => Rule(guid, actionId, [("docubridge_user", "db-user"), ("docubridge_password", password), ("docubridge_user_mode_connection", "true"),
            ("foundation_url", StandIn.BaseAddress.AbsoluteUri), .. parameters]);

    /// <summary>
    /// Uses the password given to db-user in the static constructor.
    /// </summary>
    private static XElement DbRule(string guid, string actionId, params (string Name, string Value)[] parameters) => DbRule(guid, actionId, "secret", parameters);

    [Fact]
    public void Job_checks_in_a_document_sets_reads_and_searches_its_attribute_gets_its_content_and_deletes_it()
    {
        var file = _harness.WriteFile("app/letter.txt", "hello");
        var copy = Path.Combine(_harness.WorkFolder, "copy.txt");
        // Unique per run, so the search below can match only the document this test checks in.
        var application = "APP-" + Guid.NewGuid().ToString("N");
        var criteria = new SearchCriteria { Condition = new SearchAttributeCondition { Key = "XAF", Operator = SearchAttributeConditionOperator.Equal, Value = application } }.CriteriaString;

        // Later rules read p_doc and p_obj through {{ }} placeholders. So the check-in comes
        // first, and the delete comes before the final search.
        Run(_harness,
            DbRule("checkin", CheckInFile, ("file_path", file), ("description", "Letter"), ("version", "1"), ("set_current_version", "true"),
                ("save_document_id_to", "p_doc"), ("save_object_id_to", "p_obj")),
            DbRule("set", SetAttribute, ("dvo_id", "{{p_doc}}"), ("attribute_key", "XAF"), ("attribute_values", application), ("concat_string", ","),
                ("verify_attribute", "true"), ("save_success_to", "p_set")),
            DbRule("get", GetAttribute, ("dvo_id", "{{p_doc}}"), ("attribute_key", "XAF"), ("save_value_to", "p_xaf")),
            DbRule("search", Search, ("search_criteria_text", criteria), ("save_result_to_variable", "p_found"), ("save_result_count_to", "p_count")),
            DbRule("content", GetContent, ("object_id", "{{p_obj}}"), ("save_content_to", copy)),
            DbRule("delete", Delete, ("item_id", "{{p_doc}}"), ("save_document_count_to", "p_docs"), ("save_object_count_to", "p_objs")),
            DbRule("search_again", Search, ("search_criteria_text", criteria), ("save_result_count_to", "p_left")),
            WriteOut(_harness, "{{p_doc}}|{{p_obj}}|{{p_set}}|{{p_xaf}}|{{p_found}}|{{p_count}}|{{p_docs}}|{{p_objs}}|{{p_left}}"));

        var values = ReadOut(_harness).Split('|');
        // The attribute is set and read back, and one hit is found before the delete. One document
        // and one object are deleted, with no hit after.
        Assert.Equal(["True", application, "1", "1", "1", "0"], new[] { values[2], values[3], values[5], values[6], values[7], values[8] });
        // A search hit reads the document id, /V and a version number, then the object id.
        Assert.Matches($"^{values[0]}/V\\d+/{values[1]}$", values[4]);
        Assert.Equal("hello", File.ReadAllText(copy));
    }

    [Fact]
    public void Job_imports_an_application_and_reads_the_current_view_of_its_study()
    {
        // The study of sequence 0000 (its tagging file lists a dataset and a report); 0001 replaces the tagging file.
        var stf = """
            <ectd:study xmlns:ectd="http://www.ich.org/ectd" xmlns:xlink="http://www.w3c.org/1999/xlink" dtd-version="2.2">
              <study-identifier><title>BA study</title><study-id>STUDY-7</study-id></study-identifier>
              <study-document>
                <doc-content xlink:href="../../../../../index.xml#ds-1"><file-tag name="data-tabulation-dataset-sdtm" info-type="ich"/></doc-content>
                <doc-content xlink:href="../../../../../index.xml#rep-1"><file-tag name="study-report-body" info-type="ich"/></doc-content>
              </study-document>
            </ectd:study>
            """;
        // The folder is named app, the name the view rule passes as app_name.
        var app = new EctdApplication(Path.Combine(_harness.WorkFolder, "app"));
        app.WriteSequence("0000", [new Leaf("stf-1", "m5/53/531/5311/study-7/stf-study-7.xml", Section: BaStudies, Content: stf),
            new Leaf("ds-1", "m5/53/531/5311/study-7/dm.xpt", Section: BaStudies), new Leaf("rep-1", "m5/53/531/5311/study-7/report.pdf", Section: BaStudies)]);
        // Sequence 0001 replaces stf-1 with stf-2 through modified-file; it is written but not
        // imported below.
        app.WriteSequence("0001", [new Leaf("stf-2", "m5/53/531/5311/study-7/stf-study-7.xml", "replace", BaStudies, "../0000/index.xml#stf-1", Content: stf)]);
        var pool = "pool-" + Guid.NewGuid().ToString("N");
        // The pool's path is the work folder, which holds the application folder the import rule
        // names.
        StandIn.Server.SubmissionImport.Pools.Add(new() { Name = pool, Path = _harness.WorkFolder, Type = PoolTypeDto.Import });

        // Only sequence 0000 is imported, yet the view is asked for at 0001 through its tagging
        // leaf stf-2.
        Run(_harness,
            DbRule("import", Import, ("application_path", app.Folder), ("application_sequences", "0000"), ("set_as_current_version", "true"),
                ("job_query_millisecs", "10"), ("save_success_to", "p_imported")),
            DbRule("view", GetCurrentView, ("app_name", "app"), ("sequence", "0001"), ("stf_leaf_ids", "stf-2"), ("save_result_to_var", "p_view")),
            // The view is saved with indirection: p_view names p_view_, which holds it.
            WriteOut(_harness, "{{p_imported}}|{{p_view_}}"));

        // Split at the first '|' only, so the view XML stays whole.
        var values = ReadOut(_harness).Split('|', 2);
        Assert.Equal("True", values[0]);
        var view = XElement.Parse(values[1]);
        Assert.Equal("0000", (string?)view.Attribute("sequence"));
        var dataset = view.Elements("document").Single(d => (string?)d.Element("id") == "ds-1");
        Assert.Equal((Path.Combine(app.Folder, "0000/m5/53/531/5311/study-7/dm.xpt"), "dm.xpt", "0000"),
            ((string?)dataset.Element("file_path"), (string?)dataset.Element("file"), (string?)dataset.Element("sequence")));
        // The study entry lists the study id, the last segment of its section, its file tag and
        // the tagging leaf id, which is stf-1 from sequence 0000.
        Assert.Equal(["STUDY-7", "m5-3-1-1-bioavailability-study-reports", "data-tabulation-dataset-sdtm", "stf-1"], dataset.Element("study")!.Elements().Select(e => e.Value));
        // The report is no XML or XPT file: not part of the view; the tagging file is.
        Assert.Equal(["stf-1", "ds-1"], view.Elements("document").Select(d => (string?)d.Element("id")));
    }

    [Fact]
    public void Wrong_or_missing_password_fails_the_login_and_reports_the_error()
    {
        // The first rule uses a wrong password and the second an empty one; both fail to log in.
        var (_, report) = Run(_harness,
            DbRule("get", GetAttribute, "wrong", ("dvo_id", "D1"), ("attribute_key", "XAF"), ("report_error", "true"), ("save_error_to", "p_error"), ("save_success_to", "p_ok")),
            DbRule("no_password", GetAttribute, "", ("dvo_id", "D1"), ("attribute_key", "XAF"), ("save_errorcode_to", "p_code")),
            WriteOut(_harness, "{{p_ok}}|{{p_code}}|{{p_error}}"));

        // p_ok is False from the wrong password, and the credentials error code comes from the
        // empty one, followed by the error text.
        Assert.StartsWith("False|i18n_txt_rpt_docubridge_error_connection_credentials|", ReadOut(_harness));
        Assert.Contains("Invalid user name or password", ReadOut(_harness));
        // report_error makes the wrong-password rule add one finding with the login error.
        Assert.Contains("Invalid user name or password", Assert.Single(Findings(report, "get")));
    }
}
