/*
 * Builds FDA eCTD applications with us-regional.xml files and runs the FDA extension's rules
 * against one sequence. The rules cover the current view of study datasets, application form
 * location, parent sequences, regulatory activity, grouped submissions, and modified files of
 * other applications. Regional, Activity and Applications write variants of the regional XML, and
 * Activity inserts Grouped only into 0002. Each test writes its sequences and a profile, runs the
 * job, then compares the result files and the report findings with the faults it planted.
 */
using System.Xml.Linq;
using Zalvavia.Workflow.Engine.Testing;
using Zalvavia.Workflow.Engine.Tests;
using Xunit;
using static Zalvavia.WorkflowExtensions.Tests.EctdApplication;

namespace Zalvavia.WorkflowExtensions.Tests;

/// <summary>eCTD FDA: current view of the study datasets, application form location, parent sequence.</summary>
public class FdaTests : IDisposable
{
    private const string BuildCurrentView = "643A2A98-7E36-4EED-9FDB-0B392F1E7840", CheckApplicationFormLocation = "7C7F2B01-3697-424F-9658-CA6C2BCCA3FB",
        CheckParentSequence = "6B93E8DB-0455-425F-9EC4-1E86EB09B813", ExamineRegulatoryActivity = "17B821F1-DF85-441F-A473-DA6AA590DB91",
        ProcessGroupedSubmission = "A8AD12F9-F6A5-4B9C-8B41-4C95C8ECC3B5",
        GroupedFolderNames = "C34EB6DC-4664-4F8D-9020-DD2898A41FC4", GroupedApplications = "ED92D5BE-B8CF-483F-8AD1-95AE0D67BD5A", WriteValueToFile = "31ED659C-293F-4A4B-9A26-2CD54804CDC3", IdentifySubmissionVersion = "69663057-8894-4C77-B419-81F7F14D7DBE";

    /// <summary>
    /// The section that every dataset leaf and study leaf is filed under.
    /// </summary>
    private const string Studies = "m5-clinical-study-reports/m5-3-clinical-study-reports/m5-3-1-reports-of-biopharmaceutic-studies/m5-3-1-1-bioavailability-study-reports";

    private readonly EngineHarness _harness = TestConfiguration.CreateHarness();

    public void Dispose() => _harness.Dispose();

    /// <summary>
    /// Writes one related-sequence-number element per related value, so Regional("original",
    /// "0000", "0009") names two parents.
    /// </summary>
    private static string Regional(string type, params string[] related) => $"""
        <fda-regional:fda-regional xmlns:fda-regional="http://www.ich.org/fda"><admin><application-information><submission submission-type="{type}">
        {string.Concat(related.Select(r => $"<related-sequence-number>{r}</related-sequence-number>"))}</submission></application-information></admin></fda-regional:fda-regional>
        """;

    /// <summary>0000 submits the datasets dm and lb (as an amendment); 0001 replaces dm, deletes lb, adds ae,
    /// names its parents 0000 and the missing 0009, and puts a 356h form outside its form section.</summary>
    [Fact]
    public void Job_builds_the_current_view_and_reports_form_location_and_parent_faults()
    {
        var app = new EctdApplication(Path.Combine(_harness.WorkFolder, "app"));
        // 0000's regional file marks it as an amendment, which the parent rule later reports.
        app.WriteSequence("0000", [new Leaf("dm", "m5/datasets/dm.xpt", Section: Studies), new Leaf("lb", "m5/datasets/lb.xpt", Section: Studies)], Regional("amendment"));
        // dm2 replaces dm under the same file name, and lbx deletes lb with an empty href.
        app.WriteSequence("0001", [new Leaf("dm2", "m5/datasets/dm.xpt", "replace", Studies, "../0000/index.xml#dm"), new Leaf("lbx", "", "delete", Studies, "../0000/index.xml#lb"),
            new Leaf("ae", "m5/datasets/ae.xpt", Section: Studies), new Leaf("form", "m1/us/356h.pdf", Section: "m1-administrative-information-and-prescribing-information"),
            new Leaf("form2", "m1/us/356h-b.pdf", Section: "m1-administrative-information-and-prescribing-information/fda-form-356h")], Regional("original", "0000", "0009"));
        // The views folder is created before the run, and the view rule saves its file there.
        var views = Directory.CreateDirectory(Path.Combine(_harness.WorkFolder, "views")).FullName;
        var profile = _harness.WriteFile("profiles/fda.xml", Profile(string.Concat(
            Rule("identify", IdentifySubmissionVersion, ("backbones", Ich), ("check_transition_for", ""), ("parse_dtd", "false")),
            Rule("view", BuildCurrentView, ("application_path", "{{r_app_path}}"), ("save_currentview_to_folder", views)),
            Rule("form", CheckApplicationFormLocation, ("xml_file", "{{r_sequence_path}}/index.xml"), ("app_forms", "356h"), ("parse_dtd", "false")),
            Rule("parent", CheckParentSequence, ("xml_file", "{{r_sequence_path}}/m1/us/us-regional.xml"), ("parent_types", "^original$"), ("parse_dtd", "false"))), Ich));

        // Running 0001 exercises all four rules, including its replace and delete of 0000's
        // datasets.
        var report = _harness.RunJob(profile, app.SequenceFolder("0001")).XmlReport;

        // The file name starts with the application folder name "app".
        var view = XDocument.Load(Path.Combine(views, "app_CurrentView.xml")).Root!;
        Assert.Equal("0001", (string?)view.Attribute("sequence"));
        // dm.xpt now comes from 0001's dm2 and lb is gone after its delete. ae is added, and no
        // 0000 entry remains.
        Assert.Equal(["dm.xpt 0001 dm2", "ae.xpt 0001 ae"], view.Elements("document").Select(d => $"{d.Element("file")?.Value} {d.Element("sequence")?.Value} {d.Element("id")?.Value}"));
        // Only the 356h form filed outside the fda-form-356h section is reported; form2 sits
        // inside it and passes.
        Assert.Equal([$"{app.IndexFile("0001")} | [m1-administrative-information-and-prescribing-information] m1/us/356h.pdf"], Findings(report, "form"));
        // 0000 is an amendment but parent_types admits only original. 0009 was never written, so
        // its index cannot be loaded.
        Assert.Equal([$"{app.SequenceFolder("0000")}/m1/us/us-regional.xml | Submission type of the parent sequence: amendment",
            $"{app.SequenceFolder("0001")}/m1/us/us-regional.xml | Cannot load the index file of the related sequence 0009"], Findings(report, "parent"));
    }

    /// <summary>An FDA regional 3.3 file naming the regulatory activity (submission-id) a sequence belongs to,
    /// with a grouped application (one containing no files) in 0002.</summary>
    private static string Activity(string submissionId, string sequence) => $"""
        <fda-regional:fda-regional xmlns:fda-regional="http://www.ich.org/fda" dtd-version="3.3"><admin><application-set><application><application-information>
        <application-number>123456</application-number></application-information><submission-information><submission-id>{submissionId}</submission-id>
        <sequence-number>{sequence}</sequence-number></submission-information></application>{(sequence == "0002" ? Grouped : "")}</application-set></admin></fda-regional:fda-regional>
        """;

    /// <summary>
    /// A grouped application marked as containing no files, with number 654321, submission-id 0005
    /// and sequence 0007.
    /// </summary>
    private const string Grouped = """
        <application application-containing-files="false"><application-information><application-number>654321</application-number></application-information>
        <submission-information><submission-id>0005</submission-id><sequence-number>0007</sequence-number></submission-information></application>
        """;

    /// <summary>0000, 0002 and 0003 belong to the activity begun in 0000; 0001 begins another one. 0002 is
    /// grouped with application 654321; a folder without regional file is an error.</summary>
    [Fact]
    public void Regulatory_activity_and_grouped_submission_of_the_current_sequence()
    {
        var app = new EctdApplication(Path.Combine(_harness.WorkFolder, "app"));
        // 0000, 0002 and 0003 name submission-id 0000, while 0001 names its own. No sequence has
        // leaves, only regional files.
        foreach (var (sequence, activity) in new[] { ("0000", "0000"), ("0001", "0001"), ("0002", "0000"), ("0003", "0000") })
            app.WriteSequence(sequence, [], Activity(activity, sequence));
        // The .grouped sibling of this path receives the probe rule's output.
        var result = Path.Combine(_harness.WorkFolder, "activity.xml");
        // The probe writes {{p_grouped_}} to a file so that the grouped rule's saved result can be
        // asserted. nogroup points at a folder that does not exist.
        var profile = _harness.WriteFile("profiles/activity.xml", Profile(string.Concat(Rule("activity", ExamineRegulatoryActivity, ("xml_file", "{{r_sequence_path}}/m1/us/us-regional.xml"),
            ("app_number", "123456"), ("save_result_to_file", result), ("parse_dtd", "false")),
            Rule("grouped", ProcessGroupedSubmission, ("application_sequence_folder", "{{r_sequence_path}}"), ("save_results_to", "p_grouped"), ("ignore_dtd", "true"), ("report_error", "true")),
            Rule("nogroup", ProcessGroupedSubmission, ("application_sequence_folder", "{{r_app_path}}/none"), ("report_error", "true")),
            Rule("probe", WriteValueToFile, ("value", "{{p_grouped_}}"), ("save_to_file", result + ".grouped")))));

        var report = _harness.RunJob(profile, app.SequenceFolder("0002")).XmlReport;

        // The activity listing holds the current sequence 0002 first, then 0000 and 0003; 0001 is
        // left out because its submission-id differs.
        Assert.Equal(["0002", "0000", "0003"], XDocument.Load(result).Root!.Elements("application").Select(a => a.Element("submission-information")!.Element("sequence-number")!.Value));
        // Each app entry carries the grouped application's number, sequence and submission-id from
        // Grouped: 654321, 0007 and 0005.
        Assert.Equal("<root><app><a>654321</a><s>0007</s><i>0005</i></app></root>", File.ReadAllText(result + ".grouped"));
        // The nonexistent folder has no regional file, so the rule reports an error finding.
        Assert.Equal(["Error | us-regional.xml not found"], Findings(report, "nogroup"));
    }

    /// <summary>Regional file of a submission to the given applications (all IND).</summary>
    private static string Applications(params string[] numbers) => $"""
        <fda-regional:fda-regional xmlns:fda-regional="http://www.ich.org/fda" dtd-version="3.3"><admin><application-set>{string.Concat(numbers.Select(n =>
            $"<application><application-information><application-number application-type=\"fdaat4\">{n}</application-number></application-information></application>"))}</application-set></admin></fda-regional:fda-regional>
        """;

    /// <summary>nda123456/0001 modifies files of three other applications' submissions: bla654321 (grouped with
    /// 123456 but named for the wrong type), ind777777 (grouped without 123456) and ind888888 (not grouped).</summary>
    [Fact]
    public void Modified_files_of_other_applications_must_lie_in_grouped_submissions_of_this_one()
    {
        // Three other applications each get sequence 0000 with leaf x. bla654321 lists 654321 and
        // 123456, ind777777 lists 777777 and 999999 (not 123456), and ind888888 lists only itself.
        foreach (var (folder, numbers) in new[] { ("bla654321", new[] { "654321", "123456" }), ("ind777777", ["777777", "999999"]), ("ind888888", ["888888"]) })
            new EctdApplication(Path.Combine(_harness.WorkFolder, folder)).WriteSequence("0000", [new Leaf("x", "m2/x.pdf")], Applications(numbers));
        var app = new EctdApplication(Path.Combine(_harness.WorkFolder, "nda123456"));
        app.WriteSequence("0000", [new Leaf("a", "m2/a.pdf")]);
        // own stays inside this application. g1 to g3 climb from the sequence folder to the work
        // folder and into the other applications' 0000 index.
        app.WriteSequence("0001", [new Leaf("own", "m2/a.pdf", "replace", ModifiedFile: "../0000/index.xml#a"), new Leaf("g1", "m2/b.pdf", "replace", ModifiedFile: "../../bla654321/0000/index.xml#x"),
            new Leaf("g2", "m2/c.pdf", "replace", ModifiedFile: "../../ind777777/0000/index.xml#x"), new Leaf("g3", "m2/d.pdf", "replace", ModifiedFile: "../../ind888888/0000/index.xml#x")]);
        var index = "{{r_sequence_path}}/index.xml";
        var profile = _harness.WriteFile("profiles/grouped.xml", Profile(string.Concat(
            Rule("names", GroupedFolderNames, ("xml_file", index), ("current_app_number", "123456"), ("parse_dtd", "false")),
            Rule("apps", GroupedApplications, ("xml_file", index), ("current_app_number", "123456"), ("parse_dtd", "false")))));

        // Both rules read 0001's index with 123456 as the current application number.
        var report = _harness.RunJob(profile, app.SequenceFolder("0001")).XmlReport;

        // Only g1 is reported by the names rule: its folder is bla654321 where 'ind654321' was
        // expected. own, g2 and g3 pass this rule.
        Assert.Equal(["Invalid syntax of the file reference | 'ind654321' was expected in the link to the previous file at: ID=[g1] xlink:href=[m2/b.pdf] operation=[replace] Title=[g1] [modified-file: ../../bla654321/0000/index.xml#x]"],
            Findings(report, "names"));
        // g2's target lists 777777 and 999999 but not 123456, and g3's target names only its own
        // application. g1 passes because its target lists 123456.
        Assert.Equal(["Modified file specified was not submitted to this application | ID=[g2] xlink:href=[m2/c.pdf] operation=[replace] Title=[g2] [modified-file: ../../ind777777/0000/index.xml#x]",
            "The referenced submission was not a grouped submission | ID=[g3] xlink:href=[m2/d.pdf] operation=[replace] Title=[g3] [modified-file: ../../ind888888/0000/index.xml#x]"], Findings(report, "apps"));
    }
}
