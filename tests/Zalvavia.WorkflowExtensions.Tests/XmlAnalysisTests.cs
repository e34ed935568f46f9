/*
 * Tests an eCTD XML analysis action set end to end through an engine harness. Each test builds an
 * application on disk with EctdApplication, writes a profile of named rules that pick actions by
 * id and pass parameter tuples, runs a job on one sequence folder and compares each rule's
 * findings in the XML report. Rules run in profile order within one job, so later rules can read
 * variables that earlier ones save, as the re-parse and format detection tests do. The private
 * helpers at the end build regional backbones and study tagging files that the last test places
 * into sequences.
 */
using System.Text;
using Zalvavia.Workflow.Engine.Testing;
using Zalvavia.Workflow.Engine.Tests;
using Xunit;
using static Zalvavia.WorkflowExtensions.Tests.EctdApplication;

namespace Zalvavia.WorkflowExtensions.Tests;

/// <summary>eCTD XMLAnalysis: backbone checks over a two-sequence application.</summary>
public class XmlAnalysisTests : IDisposable
{
    // ActionIds of eCTD XMLAnalysis
    private const string IdentifySubmissionVersion = "69663057-8894-4c77-b419-81f7f14d7dbe";
    private const string CheckDTDProperties = "861fd449-b6ec-4886-9f48-4257289f51ef";
    private const string CheckStylesheetProperties = "46565062-15ba-4024-a8fc-788a1b34345a";
    private const string CheckFileExistence_HREF = "97c48e23-ea16-498d-bc5f-df8dfd1492dd";
    private const string LeafCheck_ChecksumValue_Backbones = "4858ba24-c923-432b-9b7d-58cb1c4589e0";
    private const string LeafCheck_PathAndFileSyntax = "52850728-162e-4425-abba-27d3d1a67745";
    private const string LeafCheck_ModFileExistence = "6d3d2024-8a02-4222-bb42-057f438def33";
    private const string LeafCheck_PathLength = "bdbe2485-9dd3-4626-b46a-63e5f6035798";
    private const string ValidateAllBackbones = "c504a5f6-8367-421d-b9f0-3c305d227678";
    private const string CheckValueHistory = "2fe44dcd-99a5-40be-ad6b-f0f5f8307429";
    private const string CheckValueHistoryByNavigator = "849DA198-9C91-43C5-97E9-ACBE090F4017";
    private const string CheckElementHistory = "2c86a49e-1305-40aa-85bd-c7cf770e150a";
    private const string CheckTransition = "570d9ffb-ef8c-46dd-898b-e31b7fdbee99";
    private const string AutoDetectFormat = "b1806836-b0b0-42cf-a1ce-ecf15bcff194", WriteValueToFile = "31ed659c-293f-4a4b-9a26-2cd54804cdc3",
        FindUnreferencedFilesUsingIdentifiedBackbones = "66BB8224-0895-4EDC-AAE6-F5A52B199DC5";

    /// <summary>
    /// xUnit creates a new instance of the class for each Fact, so every test gets its own harness
    /// and work folder, and Dispose releases it after that test.
    /// </summary>
    private readonly EngineHarness _harness = TestConfiguration.CreateHarness();

    public void Dispose() => _harness.Dispose();

    /// <summary>
    /// 0000 has leaf a (m2), leaf b (m3), its DTD by web address and a stylesheet name in the wrong
    /// case; 0001 drops m3, replaces a (modified-file) and b (a missing leaf id), lacks c's file,
    /// gives d a wrong checksum, names e badly, gives f an operation the DTD does not allow and g a
    /// file name that is too long.
    /// </summary>
    [Fact]
    public void Job_identifies_the_backbones_and_reports_each_faulty_leaf()
    {
        // Every test roots its application in a folder named "app", which is why expected paths
        // below look like "app/0001/...".
        var app = new EctdApplication(Path.Combine(_harness.WorkFolder, "app"));
        // WriteSequence returns the path of the sequence's index.xml. Giving 0000 a web-address
        // DTD reference is what makes the dtd0 rule fail, because its pattern accepts only the
        // relative util path.
        var initial = app.WriteSequence("0000", [new Leaf("a", "m2/a.pdf"), new Leaf("b", "m3/b.pdf", Section: "m3-quality")], dtdReference: "http://www.ich.org/ectd/ich-ectd-3-2.dtd");
        // This changes the case of the stylesheet reference and nothing else, so style0 reports
        // "case differs" rather than a missing stylesheet.
        File.WriteAllText(initial, File.ReadAllText(initial).Replace("util/style/ectd-2-0.xsl", "util/style/ECTD-2-0.xsl"));
        // Leaf b1 goes under m2 with the default section, so 0001 has no m3-quality element, and
        // the elements rule reports that 0001 has lost it.
        app.WriteSequence("0001", [
            new Leaf("a1", "m2/a.pdf", "replace", ModifiedFile: "../0000/index.xml#a"),
            new Leaf("b1", "m2/b.pdf", "replace", ModifiedFile: "../0000/index.xml#nope"),
            new Leaf("c", "m2/c.pdf", WriteFile: false),
            new Leaf("d", "m2/d.pdf", Checksum: "00000000000000000000000000000000"),
            new Leaf("e", "m2/E File.pdf"),
            new Leaf("f", "m2/f.pdf", "remove"),
            new Leaf("g", "m2/a-much-too-long-file-name.pdf")]);
        // Both patterns are anchored at each end, so a reference matches only if it is exactly the
        // relative path. The {{r_app_path}} placeholder lets the dtd0 and style0 rules inspect
        // 0000 while the job runs on 0001.
        const string dtd = @"^util/dtd/ich-ectd-3-2\.dtd$", style = @"^util/style/ectd-2-0\.xsl$", initialIndex = "{{r_app_path}}/0000/index.xml";
        // Each Rule name is the key that Findings uses to select that rule's results below. For
        // the length rule, counting starts after the application's parent folder, so paths are
        // measured from "app/".
        var profile = _harness.WriteFile("profiles/xml-analysis.xml", Profile(string.Concat(
            Rule("identify", IdentifySubmissionVersion, ("backbones", Ich), ("include_history", "true"), ("report_history", "true"), ("check_transition_for", Ich), ("parse_dtd", "true")),
            Rule("dtd", CheckDTDProperties, ("xml_file", Ich), ("dtd_reference", dtd), ("parse_dtd", "true")),
            Rule("dtd0", CheckDTDProperties, ("xml_file", initialIndex), ("dtd_reference", dtd), ("parse_dtd", "true")),
            Rule("style", CheckStylesheetProperties, ("xml_file", Ich), ("stylesheet_reference", style), ("parse_dtd", "false")),
            Rule("style0", CheckStylesheetProperties, ("xml_file", initialIndex), ("stylesheet_reference", style), ("parse_dtd", "false")),
            Rule("href", CheckFileExistence_HREF, ("xml_file", Ich), ("parse_dtd", "false")),
            Rule("md5", LeafCheck_ChecksumValue_Backbones, ("backbones", Ich), ("parse_dtd", "false")),
            Rule("syntax", LeafCheck_PathAndFileSyntax, ("xml_file", Ich), ("regex_syntax", ""), ("check_mode", "file"), ("parse_dtd", "false")),
            Rule("length", LeafCheck_PathLength, ("xml_file", Ich), ("start_counting_after", "{{r_app_path_parent}}/"), ("max_value_path", "64"), ("max_value_folder", "8"), ("max_value_file", "20"), ("parse_dtd", "false")),
            Rule("modfile", LeafCheck_ModFileExistence, ("xml_file", Ich), ("operations", "replace"), ("parse_dtd", "false")),
            Rule("values", CheckValueHistory, ("xml_file", Ich), ("xpath", "//leaf[1]/title"), ("custom_relation", "NotEqualTo"), ("options", "check_against_previous_sequence"), ("parse_dtd", "false")),
            Rule("elements", CheckElementHistory, ("xml_file", Ich), ("xpath", "/ectd:ectd/*"), ("options", "check_against_previous_sequence"), ("parse_dtd", "false")),
            Rule("valid", ValidateAllBackbones, ("backbones", Ich), ("use_delivered_dtd_or_schema", "false"), ("include_history", "false")))));

        // The job runs on 0001. 0000 is reached only through the history settings and the explicit
        // initialIndex paths.
        var run = _harness.RunJob(profile, app.SequenceFolder("0001"), "/r_offline_validation:true");

        // The job output is the assertion message, so a run that did not complete shows its log.
        Assert.True(run.Completed, run.Output);
        var report = run.XmlReport;
        // The current sequence is listed first, then the history sequence 0000, because
        // include_history is true.
        Assert.Equal([$"Identified XML files in sequence 0001 | ICH eCTD 3.2 index - {app.IndexFile("0001")}", $"0000 | ICH eCTD 3.2 index - {initial}"], Findings(report, "identify"));
        // The pattern is matched by 0001's DTD reference, which is the default that WriteSequence
        // writes.
        Assert.Empty(Findings(report, "dtd"));
        Assert.Equal([@"DTD Reference | http://www.ich.org/ectd/ich-ectd-3-2.dtd : Invalid DTD path: util/dtd/ich-ectd-3-2.dtd"], Findings(report, "dtd0"));
        Assert.Empty(Findings(report, "style"));
        Assert.Equal(["Stylesheet Reference | util/style/ECTD-2-0.xsl : Invalid stylesheet path (case differs): util/style/ectd-2-0.xsl"], Findings(report, "style0"));
        // Only c is reported because its file was never written. Every other href resolves to a
        // file.
        Assert.Equal(["/0001/index.xml | ID=[c] xlink:href=[m2/c.pdf] operation=[new] Title=[c]"], Findings(report, "href"));
        // Only d's checksum differs from its file, so exactly one finding is expected. The text
        // after "/ " is not compared.
        var md5 = Assert.Single(Findings(report, "md5"));
        // The expected value is the MD5 of the content that WriteSequence writes for this leaf,
        // "content of 0001/m2/d.pdf".
        Assert.StartsWith($"/0001/index.xml: ID=[d] xlink:href=[m2/d.pdf] operation=[new] Title=[d] | Correct (calculated) checksum: {Md5("content of 0001/m2/d.pdf"u8.ToArray())} / ", md5);
        // Only e's reference, which contains a space, is reported in file mode.
        Assert.Equal(["index.xml - Invalid characters in the reference | m2/E File.pdf"], Findings(report, "syntax"));
        // Worked example: "a-much-too-long-file-name.pdf" has 29 characters, more than
        // max_value_file 20. The counted path "app/0001/m2/a-much-too-long-file-name.pdf" has 41
        // characters, within 64, and each folder has at most 4 characters, within 8. So only the
        // file-name finding appears.
        Assert.Equal(["The file name exceeds the maximum length | app/0001/m2/a-much-too-long-file-name.pdf"], Findings(report, "length"));
        // The predicate form of Assert.Single requires exactly one matching finding. a1 points to
        // an ID that exists in 0000 and so must not match.
        Assert.Single(Findings(report, "modfile"), finding => finding.StartsWith("The referenced leaf was not found | /0001/index.xml : ../0000/index.xml#nope - ID=[b1] xlink:href=[m2/b.pdf] operation=[replace]"));
        // The first leaf's title in each sequence is compared, "a" in 0000 against "a1" in 0001,
        // and one finding shows both.
        Assert.Equal(["Compared with the initial sequence 0000 | [a] / [a1]"], Findings(report, "values"));
        // The m3-quality element exists in 0000 but not in 0001, which is reported as invalid
        // history.
        Assert.Equal(["Invalid history between sequence 0000 and sequence 0001 | ectd:ectd[1]/m3-quality[1]"], Findings(report, "elements"));
        // Only f fails DTD validation, because its operation value is outside the allowed list.
        // The line and column are positions in the generated 0001 index.
        Assert.Equal(["/0001/index.xml | Line 21, column 18: 'remove' is not in the enumeration list."], Findings(report, "valid"));
    }

    /// <summary>0001's replace leaf points to a leaf 0000 lacks; the operations are listed with a space after the comma.</summary>
    [Fact]
    public void Modified_file_check_trims_the_listed_operations()
    {
        // This test uses a two-sequence application whose replace leaf points to an ID that 0000
        // lacks.
        var app = new EctdApplication(Path.Combine(_harness.WorkFolder, "app"));
        app.WriteSequence("0000", [new Leaf("a", "m2/a.pdf")]);
        app.WriteSequence("0001", [new Leaf("b1", "m2/b.pdf", "replace", ModifiedFile: "../0000/index.xml#nope")]);
        // The operations value has a space after the comma. One finding is expected only if "
        // replace" is trimmed to match the leaf's "replace".
        var profile = _harness.WriteFile("profiles/modfile.xml", Profile(Rule("modfile", LeafCheck_ModFileExistence, ("xml_file", "{{r_sequence_path}}/index.xml"), ("operations", "new, replace"), ("parse_dtd", "false"))));

        var report = _harness.RunJob(profile, app.SequenceFolder("0001")).XmlReport;

        // Assert.Single requires the missing leaf to be reported exactly once.
        Assert.StartsWith("The referenced leaf was not found | /0001/index.xml : ../0000/index.xml#nope - ID=[b1]", Assert.Single(Findings(report, "modfile")));
    }

    /// <summary>0000 and 0001 have the same dtd-version: a strict relation is broken, an "or equal" one holds.</summary>
    [Fact]
    public void Value_history_by_navigator_reports_an_equal_value_for_strict_relations_only()
    {
        // Both sequences get the default index, so their dtd-version values are equal.
        var app = new EctdApplication(Path.Combine(_harness.WorkFolder, "app"));
        app.WriteSequence("0000", [new Leaf("a", "m2/a.pdf")]);
        app.WriteSequence("0001", [new Leaf("b", "m2/b.pdf")]);
        // The profile has one rule per relation, each named after its relation, so Findings can
        // select each result separately.
        var profile = _harness.WriteFile("profiles/history.xml", Profile(string.Concat(new[] { "GreaterThan", "GreaterThanOrEqualTo", "SmallerThan", "SmallerThanOrEqualTo" }.Select(relation =>
            Rule(relation, CheckValueHistoryByNavigator, ("xml_file", "{{r_sequence_path}}/index.xml"), ("xpath", "/ectd:ectd/@dtd-version"), ("custom_relation", relation),
                ("options", "check_against_previous_sequence"), ("parse_dtd", "false"))))));

        // The initial sequence number is passed on the command line. The finding text names it as
        // "initial sequence 0000".
        var report = _harness.RunJob(profile, app.SequenceFolder("0001"), "/initial_sequence_number:0000").XmlReport;

        // The values are 3.2 and 3.2. A strict relation fails on equal values and an "or equal"
        // relation passes, so only GreaterThan and SmallerThan produce this finding.
        const string equal = "Compared with the initial sequence 0000 | ectd:ectd[1]/@dtd-version ====> [3.2]/[3.2]";
        Assert.Equal([equal], Findings(report, "GreaterThan"));
        Assert.Empty(Findings(report, "GreaterThanOrEqualTo"));
        Assert.Equal([equal], Findings(report, "SmallerThan"));
        Assert.Empty(Findings(report, "SmallerThanOrEqualTo"));
    }

    /// <summary>With the delivered DTD or schema, a schema backbone (a profile definition) without a schema
    /// location is reported and the index after it is still validated.</summary>
    [Fact]
    public void Validation_with_delivered_schema_goes_on_after_a_file_without_schema_location()
    {
        // 0001 contains one leaf with the remove operation, which the index validation is expected
        // to reject after the plain file's finding.
        var app = new EctdApplication(Path.Combine(_harness.WorkFolder, "app"));
        app.WriteSequence("0001", [new Leaf("f", "m2/f.pdf", "remove")]);
        // This file is placed in the sequence root so the definition's indexfiles pattern
        // "a-plain\.xml$" can identify it.
        var plain = Path.Combine(app.SequenceFolder("0001"), "a-plain.xml");
        File.WriteAllText(plain, """<t:doc xmlns:t="urn:test" />""");
        // The definition identifies the file by the root element /t:doc in urn:test and asks for
        // validation against test.xsd. The file itself declares no schema location.
        const string definition = """<resx><definitions><version id="test_xsd" description="Test schema file" versionno="1.0"><indexfiles>a-plain\.xml$</indexfiles>"""
            + """<xpath_identify>/t:doc</xpath_identify><namespace tag="t">urn:test</namespace><schema_namespace>urn:test</schema_namespace><definition><file type="xsd" path="test.xsd" validation="true" /></definition></version></definitions></resx>""";
        // The definition is inserted just before the first "<settings>" in the generated profile.
        // Profile is given the backbones that are allowed, here Ich and "test_xsd".
        var profile = _harness.WriteFile("profiles/delivered.xml", Profile(string.Concat(
            Rule("identify", IdentifySubmissionVersion, ("backbones", ""), ("include_history", "false"), ("check_transition_for", ""), ("parse_dtd", "false")),
            Rule("valid", ValidateAllBackbones, ("backbones", ""), ("use_delivered_dtd_or_schema", "true"), ("include_history", "false"))), Ich, "test_xsd").Replace("<settings>", definition + "<settings>"));

        var run = _harness.RunJob(profile, app.SequenceFolder("0001"), "/r_offline_validation:true");

        // Findings keep the order in which files were validated: the plain file first, then the
        // index.
        var findings = Findings(run.XmlReport, "valid");
        Assert.Equal(2, findings.Length);
        // Only the start of the plain file's finding, its path, is fixed.
        Assert.StartsWith(plain + " | ", findings[0]);
        Assert.Equal("/0001/index.xml | Line 6, column 18: 'remove' is not in the enumeration list.", findings[1]);
    }

    /// <summary>
    /// Offline, 0000's DTD at an unmapped web address is refused, so 0000 cannot be loaded; the
    /// profile allows another backbone only, so 0001's ICH index is found but inappropriate.
    /// </summary>
    [Fact]
    public void Identification_reports_unloadable_and_not_allowed_index_files()
    {
        var app = new EctdApplication(Path.Combine(_harness.WorkFolder, "app"));
        // The unmapped DTD address, combined with offline validation and parse_dtd true, makes
        // 0000 fail to load.
        var initial = app.WriteSequence("0000", [new Leaf("a", "m2/a.pdf")], dtdReference: "http://www.example.org/unmapped.dtd");
        app.WriteSequence("0001", [new Leaf("b", "m2/b.pdf")]);
        // The only extra allowed backbone passed to Profile is "some-other-backbone", so the ICH
        // index is not among the allowed ones.
        var profile = _harness.WriteFile("profiles/identify.xml", Profile(
            Rule("identify", IdentifySubmissionVersion, ("backbones", ""), ("include_history", "true"), ("check_transition_for", ""), ("parse_dtd", "true")), "some-other-backbone"));

        var run = _harness.RunJob(profile, app.SequenceFolder("0001"), "/r_offline_validation:true");

        var findings = Findings(run.XmlReport, "identify");
        Assert.Equal(2, findings.Length);
        // The first finding names the file that could not be loaded. Its middle part is not
        // compared.
        Assert.StartsWith($"Cannot load the file {initial} | ", findings[0]);
        Assert.EndsWith("/Offline validation: 'http://www.example.org/unmapped.dtd' is not mapped to a local file.", findings[0]);
        // 0001 still loads, but it is reported as not appropriate rather than identified.
        Assert.Equal($"Identified XML files not appropriate for sequence 0001 | ICH eCTD 3.2 index - {app.IndexFile("0001")}", findings[1]);
    }

    /// <summary>A re-parse with the settings of the first identification lists each backbone of 0001 once.</summary>
    [Fact]
    public void Reparse_lists_each_backbone_once()
    {
        var app = new EctdApplication(Path.Combine(_harness.WorkFolder, "app"));
        // Writing 0001 with a US regional file gives the sequence two backbones, the index and the
        // regional file.
        app.WriteSequence("0001", [new Leaf("b", "m2/b.pdf")], UsRegional(Md5("cover"u8.ToArray())), "us");
        var files = Path.Combine(_harness.WorkFolder, "files.txt");
        // The tuple array is shared so the re-parse rule repeats the first identification's
        // settings exactly and then adds two settings through the spread.
        var identify = new[] { ("backbones", ""), ("include_history", "false"), ("check_transition_for", ""), ("parse_dtd", "false") };
        // The reparse rule saves its file list to p_files. The write rule expands {{p_files}} and
        // writes it to files.txt.
        var profile = _harness.WriteFile("profiles/reparse.xml", Profile(string.Concat(
            Rule("identify", IdentifySubmissionVersion, identify),
            Rule("reparse", IdentifySubmissionVersion, [.. identify, ("reparse_files", "true"), ("save_results_to_var", "p_files")]),
            Rule("write", WriteValueToFile, ("value", "{{p_files}}"), ("save_to_file", files))), Ich, "us_3.3"));

        var run = _harness.RunJob(profile, app.SequenceFolder("0001"));

        Assert.True(run.Completed, run.Output);
        // Two '|'-separated parts mean the index and the regional file are each listed once. If
        // the re-parse added to the first identification's list, there would be four parts.
        Assert.Equal(2, File.ReadAllText(files).Split('|').Length);
    }

    /// <summary>0001 goes back from the 3.2 index of 0000 to 3.1: a transition error for both checks.</summary>
    [Fact]
    public void Going_back_to_an_older_index_version_is_a_transition_error()
    {
        var app = new EctdApplication(Path.Combine(_harness.WorkFolder, "app"));
        app.WriteSequence("0000", [new Leaf("a", "m2/a.pdf")]);
        var current = app.WriteSequence("0001", [new Leaf("b", "m2/b.pdf")]);
        // Only the version attribute of 0001's index drops from 3.2 to 3.1. 0000 keeps 3.2.
        File.WriteAllText(current, File.ReadAllText(current).Replace("dtd-version=\"3.2\"", "dtd-version=\"3.1\""));
        // Both the identify rule and the transition rule check transitions for ich_ectd. Profile
        // allows ich_ectd_3-1 so that 0001's 3.1 index is accepted.
        var profile = _harness.WriteFile("profiles/transition.xml", Profile(string.Concat(
            Rule("identify", IdentifySubmissionVersion, ("backbones", "ich_ectd"), ("include_history", "false"), ("check_transition_for", "ich_ectd"), ("parse_dtd", "false")),
            Rule("transition", CheckTransition, ("check_transition_for", "ich_ectd"))), Ich, "ich_ectd_3-1"));

        var run = _harness.RunJob(profile, app.SequenceFolder("0001"));

        var report = run.XmlReport;
        const string error = "Not allowed transition between backbone versions | Not allowed transition from ICH eCTD 3.2 index in sequence 0000";
        // Contains is used because the identify rule may also report other findings. The
        // transition rule is expected to report only this one.
        Assert.Contains(error, Findings(report, "identify"));
        Assert.Equal([error], Findings(report, "transition"));
    }

    /// <summary>
    /// Ba is the element path of the bioavailability study report section and is used as a leaf
    /// Section. StudyFolder is the folder path used in file references.
    /// </summary>
    private const string Ba = "m5-clinical-study-reports/m5-3-clinical-study-reports/m5-3-1-reports-of-biopharmaceutic-studies/m5-3-1-1-bioavailability-study-reports",
        StudyFolder = "m5/53-clin-stud-rep/531-rep-biopharm-stud/5311-ba-stud-rep";

    /// <summary>
    /// The regional file is written under m1/eu, so the DOCTYPE "../../util" resolves to the
    /// sequence's util folder. The cover href resolves to the file written by the real-form test.
    /// coverMd5 must be the MD5 of that file's content, or the checksum will not match.
    /// </summary>
    private static string EuRegional(string coverMd5) => $"""
        <?xml version="1.0" encoding="UTF-8"?>
        <!DOCTYPE eu:eu-backbone SYSTEM "../../util/dtd/eu-regional.dtd">
        <eu:eu-backbone xmlns:eu="http://europa.eu.int" xmlns:xlink="http://www.w3c.org/1999/xlink" dtd-version="3.0.4" xml:lang="en">
          <eu-envelope><envelope country="de">
            <submission type="maa" mode="single"><number>DE/H/1234/001/DC</number></submission><submission-unit type="initial" />
            <applicant>Example Pharma GmbH</applicant><agency code="DE-BFARM" /><procedure type="decentralised" />
            <invented-name>Examplan</invented-name><inn>examplanib</inn><sequence>0000</sequence>
            <submission-description>Initial marketing authorisation application</submission-description>
          </envelope></eu-envelope>
          <m1-eu><m1-0-cover><specific country="de">
            <leaf ID="eu-cover-de" operation="new" checksum-type="md5" checksum="{coverMd5}" xlink:type="simple" xlink:href="10-cover/de/de-cover.pdf" application-version="PDF 1.7" xml:lang="de"><title>Anschreiben</title></leaf>
          </specific></m1-0-cover></m1-eu>
        </eu:eu-backbone>
        """;

    /// <summary>
    /// This is the US counterpart: its cover.pdf sits next to the regional file in m1/us. Its
    /// DOCTYPE is a web address rather than a util path.
    /// </summary>
    private static string UsRegional(string coverMd5) => $"""
        <?xml version="1.0" encoding="UTF-8"?>
        <!DOCTYPE fda-regional:fda-regional SYSTEM "https://www.accessdata.fda.gov/static/eCTD/us-regional-v3-3.dtd">
        <fda-regional:fda-regional xmlns:fda-regional="http://www.ich.org/fda" xmlns:xlink="http://www.w3c.org/1999/xlink" dtd-version="3.3" xml:lang="en">
          <admin><applicant-info><id>123456789</id><company-name>Example Pharma Inc.</company-name><submission-description>Original application</submission-description>
            <applicant-contacts><applicant-contact><applicant-contact-name applicant-contact-type="fdaact1">Jane Doe</applicant-contact-name>
              <telephones><telephone telephone-number-type="fdatnt1">+1-555-0100</telephone></telephones><emails><email>jane.doe@example.com</email></emails></applicant-contact></applicant-contacts></applicant-info>
            <application-set><application application-containing-files="true"><application-information><application-number application-type="fdaat1">123456</application-number></application-information>
              <submission-information><submission-id submission-type="fdast1">0001</submission-id><sequence-number submission-sub-type="fdasst1">0001</sequence-number></submission-information></application></application-set></admin>
          <m1-regional><m1-2-cover-letters>
            <leaf ID="us-cover" operation="new" checksum-type="md5" checksum="{coverMd5}" xlink:type="simple" xlink:href="cover.pdf" application-version="PDF 1.7"><title>Cover letter</title></leaf>
          </m1-2-cover-letters></m1-regional>
        </fda-regional:fda-regional>
        """;

    /// <summary>A study tagging file in <see cref="StudyFolder"/>/&lt;study&gt; tagging the report leaf; without file tags when <paramref name="tagged"/> is false.</summary>
    private static string Stf(string study, bool tagged = true) => $"""
        <?xml version="1.0" encoding="UTF-8"?>
        <!DOCTYPE ectd:study SYSTEM "../../../../../util/dtd/ich-stf-v2-2.dtd">
        <ectd:study xmlns:ectd="http://www.ich.org/ectd" xmlns:xlink="http://www.w3c.org/1999/xlink" xml:lang="en" dtd-version="2.2">
          <study-identifier><title>Bioavailability study {study}</title><study-id>{study}</study-id><category name="species" info-type="ich">human</category></study-identifier>
          <study-document><doc-content xlink:href="../../../../../index.xml#rep-{study}"><title>Study report</title>{(tagged ? "<file-tag name=\"study-report\" info-type=\"ich\" />" : "")}</doc-content></study-document>
        </ectd:study>
        """;

    /// <summary>
    /// A real-form application: 0000 with an EU regional file and an STF, 0001 with a US regional file, a
    /// replaced clinical overview and an STF without file tags (invalid). The job finds every backbone by
    /// config's definitions, validates them against config's DTDs, detects each sequence's format and region,
    /// and finds 0001's draft.pdf unreferenced (cover.pdf is referenced by the US regional file only).
    /// </summary>
    [Fact]
    public void Real_form_application_is_identified_validated_detected_and_its_references_followed()
    {
        // 0000 gets an EU regional file and a tagged STF. 0001 replaces 0000's clinical overview,
        // adds an untagged STF and gets a US regional file.
        var app = new EctdApplication(Path.Combine(_harness.WorkFolder, "app"));
        const string euCover = "EU cover letter", usCover = "US cover letter";
        const string m22 = "m2-common-technical-document-summaries/m2-2-introduction", m25 = "m2-common-technical-document-summaries/m2-5-clinical-overview";
        // Each STF is itself a leaf whose Content is the generated study tagging file. Its
        // doc-content points back to the report leaf "rep-<study>" in the same index.
        string[] indexes =
        [
            app.WriteSequence("0000", [new Leaf("intro", "m2/22-intro/introduction.pdf", Section: m22), new Leaf("co", "m2/25-clin-over/clinical-overview.pdf", Section: m25),
                new Leaf("stf-EX101", $"{StudyFolder}/ex101/stf-ex101.xml", Section: Ba, Content: Stf("EX101")), new Leaf("rep-EX101", $"{StudyFolder}/ex101/report.pdf", Section: Ba)],
                EuRegional(Md5(Encoding.UTF8.GetBytes(euCover))), "eu"),
            app.WriteSequence("0001", [new Leaf("co2", "m2/25-clin-over/clinical-overview.pdf", "replace", m25, "../0000/index.xml#co"),
                new Leaf("stf-EX102", $"{StudyFolder}/ex102/stf-ex102.xml", Section: Ba, Content: Stf("EX102", false)), new Leaf("rep-EX102", $"{StudyFolder}/ex102/report.pdf", Section: Ba)],
                UsRegional(Md5(Encoding.UTF8.GetBytes(usCover))), "us"),
        ];
        // Replace affects every checksum-type attribute, so every leaf of both indexes gains these
        // extra attributes. The 'valid' rule still expects no index errors, so they must be
        // allowed by the DTD.
        foreach (var index in indexes)
            File.WriteAllText(index, File.ReadAllText(index).Replace("checksum-type=", "application-version=\"PDF 1.7\" version=\"1\" keywords=\"examplanib\" xml:lang=\"en\" checksum-type="));
        // This content is what euCover's MD5 was computed from, so the EU cover leaf's checksum
        // matches.
        _harness.WriteFile(Path.Combine(app.SequenceFolder("0000"), "m1", "eu", "10-cover", "de", "de-cover.pdf"), euCover);
        // The US cover is written in m1/us, where UsRegional's relative href "cover.pdf" points.
        File.WriteAllText(Path.Combine(app.SequenceFolder("0001"), "m1", "us", "cover.pdf"), usCover);
        // No backbone references draft.pdf. It is the one file the unref rule should report.
        File.WriteAllText(Path.Combine(app.SequenceFolder("0001"), "m2", "25-clin-over", "draft.pdf"), "draft");
        var detected = Path.Combine(_harness.WorkFolder, "detected.txt");
        // The unref rule follows references from backbones whose names start with ich_ or us_. Its
        // filter ignores index.xml, index-md5.txt and anything under /util/. The two detect rules
        // save to variables that the write rule joins with a space.
        var profile = _harness.WriteFile("profiles/real-form.xml", Profile(string.Concat(
            Rule("identify", IdentifySubmissionVersion, ("backbones", ""), ("include_history", "true"), ("report_history", "true"), ("check_transition_for", ""), ("parse_dtd", "true")),
            Rule("valid", ValidateAllBackbones, ("backbones", ""), ("use_delivered_dtd_or_schema", "false"), ("include_history", "true")),
            Rule("unref", FindUnreferencedFilesUsingIdentifiedBackbones, ("path", "{{r_sequence_path}}"), ("backbones", "ich_,us_"), ("filter_ignore", @"index(-md5\.txt|\.xml)$|/util/")),
            Rule("detect0", AutoDetectFormat, ("path", "{{r_app_path}}/0000"), ("save_result_to", "p_detect0")),
            Rule("detect1", AutoDetectFormat, ("path", "{{r_app_path}}/0001"), ("save_result_to", "p_detect1")),
            Rule("write", WriteValueToFile, ("value", "{{p_detect0}} {{p_detect1}}"), ("save_to_file", detected))), Ich, "eu_3.0", "us_3.3", "stf_2.2"));

        var run = _harness.RunJob(profile, app.SequenceFolder("0001"), "/r_offline_validation:true");

        Assert.True(run.Completed, run.Output);
        var report = run.XmlReport;
        // Local helper: a sequence label equal to "0000" maps to 0000's folder, and any other
        // label maps to 0001's folder.
        string Found(string sequence, string description, string file) => $"{sequence} | {description} - {Path.Combine(app.SequenceFolder(sequence == "0000" ? "0000" : "0001"), file)}";
        // The order is the current sequence's index, regional file and STF, followed by the same
        // three for history sequence 0000.
        Assert.Equal([Found("Identified XML files in sequence 0001", "ICH eCTD 3.2 index", "index.xml"), Found("Identified XML files in sequence 0001", "US FDA Module 1 3.3 regional", "m1/us/us-regional.xml"),
            Found("Identified XML files in sequence 0001", "ICH study tagging file 2.2", $"{StudyFolder}/ex102/stf-ex102.xml"), Found("0000", "ICH eCTD 3.2 index", "index.xml"),
            Found("0000", "EU Module 1 3.0 regional", "m1/eu/eu-regional.xml"), Found("0000", "ICH study tagging file 2.2", $"{StudyFolder}/ex101/stf-ex101.xml")], Findings(report, "identify"));
        // Only 0001's STF, which has no file tags, fails validation, so exactly one finding with
        // that path is expected.
        Assert.StartsWith($"/0001/{StudyFolder}/ex102/stf-ex102.xml | Line ", Assert.Single(Findings(report, "valid")));
        Assert.Equal(["Files not referenced | /0001/m2/25-clin-over/draft.pdf"], Findings(report, "unref"));
        // Detection gives format, region and version per sequence: EU 3.0 for 0000 and US 3.3 for
        // 0001.
        Assert.Equal("format_ectd|eu|3.0 format_ectd|us|3.3", File.ReadAllText(detected));
    }
}
