/*
 * Builds two-sequence eCTD applications on disk and runs a profile of STF checks against sequence
 * 0001. Each check then has to report exactly one expected finding. An identify rule comes first
 * in each profile, ahead of the rules that take the stf_2.2 backbone. The index path reaches the
 * rules as {{r_sequence_path}}/index.xml. The first test plants one fault per check. The second
 * test lists the STF leaves in the r_stf_leaf_ids argument instead of selecting them by XPath.
 */
using Zalvavia.Workflow.Engine.Testing;
using Zalvavia.Workflow.Engine.Tests;
using Xunit;
using static Zalvavia.WorkflowExtensions.Tests.EctdApplication;

namespace Zalvavia.WorkflowExtensions.Tests;

/// <summary>eCTD STF: study tagging files of a two-sequence application, over the backbones XMLAnalysis identified.</summary>
public class StfTests : IDisposable
{
    /// <summary>
    /// Activity identifiers, one per STF check, passed to Rule after the rule id.
    /// </summary>
    private const string StudyIdsMustNotChange = "54660E00-FFE2-4527-8780-477747E50D3E", FileName = "349020AA-2164-4B6E-B22C-5C71EBE34BE3",
        FileExistence = "63800C27-8E48-4A09-9F08-F73BB8FA0BEA", MetaDataExistence = "990E6FFB-D55C-4D43-ABE9-25E1CEB46400",
        ValidValues = "66D740CC-3B40-4EB4-A021-BA088FB4E064", TitleMatch = "CE9FA8AC-8E87-4468-9080-F4B2CC85E317",
        ReferenceToLeaves = "10F2733C-EB53-4A0D-958E-9B0B3C157063", ReferenceCompleteness = "486A1528-6BB6-4888-99F0-E92208556EEF", TitleMatchDocContent = "BB289749-05E5-4A81-8F4E-AD3411F9C6A3",
        ReferenceToOtherStf = "57EB9E1A-BD3D-458A-864D-EB428A4475F8", Cumulative = "55466C11-1CEC-4115-A881-21240BB8C094",
        DocContentTitleUsed = "B7EF7626-347B-488D-B25C-0A39B487EF5F", ReferenceCount = "5E1CDD04-B2F5-4012-843D-4FF22016AA90", StylesheetVersion = "6C762EC0-FF44-4138-B47A-17FC66102BB7",
        DtdVersionInLeaf = "DEE395E7-1BFF-48D6-972D-0A026FE966FE", IdentifySubmissionVersion = "69663057-8894-4C77-B419-81F7F14D7DBE";

    /// <summary>config's STF backbone.</summary>
    private const string IchStf = "stf_2.2";

    /// <summary>
    /// Folder is the href prefix of every leaf inside a sequence; Studies is the section the leaves
    /// are filed under.
    /// </summary>
    private const string Folder = "m5/53-clin-stud-rep", Studies = "m5-clinical-study-reports/m5-3-clinical-study-reports";

    /// <summary>
    /// Each test writes its application under this harness's work folder, so tests do not share
    /// files.
    /// </summary>
    private readonly EngineHarness _harness = TestConfiguration.CreateHarness();

    /// <summary>
    /// The per-test harness and its work folder are released here.
    /// </summary>
    public void Dispose() => _harness.Dispose();

    /// <summary>An STF whose documents (default: the report leaf rep, titled "Report") cite index leaves.</summary>
    private static string Stf(string id, string title, string species, string style = "ectd-2-0.xsl", params (string Href, string Title)[] documents) => $"""
        <?xml-stylesheet type="text/xsl" href="../../util/style/{style}"?>
        <ectd:study xmlns:ectd="http://www.ich.org/ectd" xmlns:xlink="http://www.w3c.org/1999/xlink" xml:lang="en" dtd-version="2.2">
        <study-identifier><title>{title}</title><study-id>{id}</study-id><category name="species" info-type="ich">{species}</category></study-identifier>
        <study-document>{string.Concat((documents.Length == 0 ? [("../../index.xml#rep", "Report")] : documents).Select(d => $"<doc-content xlink:href=\"{d.Href}\"><title>{d.Title}</title></doc-content>"))}</study-document></ectd:study>
        """;

    /// <summary>0001 replaces 0000's STF with another study id, adds an STF named against the rule with no
    /// title (its leaf has one), an invalid species, empty document titles, a missing stylesheet, a citation
    /// of a missing leaf in 0000 and one of an STF leaf; stf-s1's report title differs from its leaf's. 0001
    /// references an STF it does not deliver, references stf-s1 twice (the second leaf without the STF
    /// version), and has a report no STF cites.</summary>
    [Fact]
    public void Job_reports_one_fault_per_stf_check()
    {
        // The application root; WriteSequence creates one subfolder per sequence number.
        var app = new EctdApplication(Path.Combine(_harness.WorkFolder, "app"));
        // Sequence 0000 holds study S1 only, the baseline that 0001 replaces.
        app.WriteSequence("0000", [new Leaf("stf0", $"{Folder}/stf-s1.xml", Section: Studies, Content: Stf("S1", "Study 1", "human"))]);
        // Every leaf plants one fault. stf1 replaces stf0 but changes the study id to S1X.
        // STF_S2.xml breaks the file-name regex and has an empty title. stf2 also has an invalid
        // species, a missing stylesheet and two empty document titles. dup repeats stf1's href.
        // stf3 is never written. orphan.pdf is cited by no STF.
        app.WriteSequence("0001", [new Leaf("stf1", $"{Folder}/stf-s1.xml", "replace", Studies, "../0000/index.xml#stf0", Content: Stf("S1X", "Study 1", "human"), Title: "Study 1"),
            new Leaf("stf2", $"{Folder}/STF_S2.xml", Section: Studies, Content: Stf("S2", "", "martian", "missing.xsl", ("../../../0000/index.xml#nope", ""), ("../../index.xml#stf1", "")), Title: "Study 2"),
            new Leaf("dup", $"{Folder}/stf-s1.xml", Section: Studies, WriteFile: false, Title: "Study 1"),
            new Leaf("rep", $"{Folder}/s1-report.pdf", Section: Studies), new Leaf("orphan", $"{Folder}/orphan.pdf", Section: Studies), new Leaf("stf3", $"{Folder}/stf-s3.xml", Section: Studies, WriteFile: false)]);
        // Adds a version attribute to stf1's leaf in 0001's index. The dup leaf, with the same
        // href, keeps none, which the version check reports. The string replace needs the index to
        // contain ID="stf1" exactly as written.
        File.WriteAllText(app.IndexFile("0001"), File.ReadAllText(app.IndexFile("0001")).Replace("ID=\"stf1\"", "ID=\"stf1\" version=\"STF 2.2\""));
        // Only "human" is listed. The three placeholders in xpath_valid_values select a value
        // element by name, info-type and text, so stf2's "martian" category finds no match.
        var values = _harness.WriteFile("valid-values.xml", """<values><value name="species" info-type="ich">human</value></values>""");
        // The engine fills {{r_sequence_path}} at run time, here with 0001's folder, which RunJob
        // gets below.
        var index = "{{r_sequence_path}}/index.xml";
        // Most rules set parse_dtd to false. "identify" comes first so that the rules taking
        // IchStf as backbones run after it. The check_target_exists setting makes "targets" report
        // a citation whose leaf is missing.
        var profile = _harness.WriteFile("profiles/stf.xml", Profile(string.Concat(
            Rule("identify", IdentifySubmissionVersion, ("backbones", IchStf), ("check_transition_for", ""), ("parse_dtd", "false")),
            Rule("ids", StudyIdsMustNotChange, ("xml_file", index), ("xpath", "//leaf"), ("parse_dtd", "false")),
            Rule("name", FileName, ("backbones", IchStf), ("regex", @"/stf-[a-z0-9-]+\.xml$")),
            Rule("exists", FileExistence, ("xml_file", index), ("xpath", "//leaf/@xlink:href"), ("parse_dtd", "false")),
            Rule("meta", MetaDataExistence, ("xml_file", index), ("xpath", "//leaf/@xlink:href"), ("xpath_metadata", "//study-identifier/title"), ("parse_dtd", "false")),
            Rule("values", ValidValues, ("backbones", IchStf), ("xpath", "//category"), ("filepath_valid_values", values),
                ("xpath_valid_values", "/values/value[@name={0}][@info-type={1}][.={2}]"), ("parse_dtd", "false")),
            Rule("titles", TitleMatch, ("xml_file", index), ("xpath", "//leaf[contains(@xlink:href,'.xml')]"), ("parse_dtd", "false")),
            Rule("targets", ReferenceToLeaves, ("backbones", IchStf), ("check_target_exists", "true"), ("parse_dtd", "false")),
            Rule("complete", ReferenceCompleteness, ("index_file", index), ("backbones", IchStf), ("xpath_stf_leaf", "//leaf[contains(@xlink:href,'.pdf')]"), ("parse_dtd", "false")),
            Rule("doctitle", DocContentTitleUsed, ("backbones", IchStf), ("xpath", "//doc-content/title[.='']"), ("parse_dtd", "false")),
            Rule("count", ReferenceCount, ("xml_file", index), ("xpath", "//leaf/@xlink:href"), ("parse_dtd", "false")),
            Rule("style", StylesheetVersion, ("backbones", IchStf), ("report_errors", "true")),
            Rule("doctitles", TitleMatchDocContent, ("backbones", IchStf), ("xpath_to_href", "@xlink:href"), ("parse_dtd", "false")),
            Rule("otherstf", ReferenceToOtherStf, ("backbones", IchStf), ("parse_dtd", "false")),
            Rule("cumulative", Cumulative, ("backbones", IchStf), ("xpath", "//doc-content/@xlink:href"), ("parse_dtd", "false")),
            Rule("version", DtdVersionInLeaf, ("xml_file", index), ("xpath", "//leaf[contains(@xlink:href,'stf-')]"), ("parse_dtd", "false"))), IchStf));

        // Only 0001 is run; 0000 is reached through the relative hrefs in 0001's index and STFs.
        var report = _harness.RunJob(profile, app.SequenceFolder("0001")).XmlReport;

        // Shows the old and new study id, S1 ===> S1X, for the replaced STF.
        Assert.Equal([$"The study ID changed | 0001: [S1] ===> [S1X] (/{Folder}/stf-s1.xml)"], Findings(report, "ids"));
        // STF_S2.xml fails /stf-[a-z0-9-]+\.xml$ on its upper-case letters and its underscore.
        Assert.Equal([$"The STF file name is incorrect | /0001/{Folder}/STF_S2.xml"], Findings(report, "name"));
        // Only stf3, whose file was never written, is missing. The href is reported without a
        // leading slash or sequence folder.
        Assert.Equal([$"Cannot find the file | {Folder}/stf-s3.xml"], Findings(report, "exists"));
        Assert.Equal([$"Missing STF metadata | /0001/{Folder}/STF_S2.xml"], Findings(report, "meta"));
        // The title check compares stf2's empty STF title with its leaf's title, "Study 2".
        Assert.Equal(["The study title does not match | stf2: [] / [Study 2]"], Findings(report, "titles"));
        // The citation of the missing leaf "nope" in 0000 is reported again under "cumulative"
        // because it points into another sequence.
        Assert.Equal([$"/0001/{Folder}/STF_S2.xml | ../../../0000/index.xml#nope"], Findings(report, "targets"));
        // stf1 cites rep under the title "Report", while the finding shows the leaf's title as
        // [rep].
        Assert.Equal([$"/0001/{Folder}/stf-s1.xml | ../../index.xml#rep: [rep] / [Report]"], Findings(report, "doctitles"));
        // stf2's second document cites stf1, itself an STF leaf.
        Assert.Equal([$"/0001/{Folder}/STF_S2.xml | ../../index.xml#stf1"], Findings(report, "otherstf"));
        Assert.Equal([$"The STF references another sequence | /0001/{Folder}/STF_S2.xml ==> ../../../0000/index.xml#nope"], Findings(report, "cumulative"));
        // rep is cited by stf1's default document, so only orphan.pdf is reported, with its leaf
        // id in brackets.
        Assert.Equal([$"Issues found | {Folder}/orphan.pdf [orphan]"], Findings(report, "complete"));
        Assert.Equal([$"Issues found | /0001/{Folder}/STF_S2.xml"], Findings(report, "doctitle"));
        // stf-s1.xml is the href of both stf1 and dup in 0001, so it counts as referenced more
        // than once.
        Assert.Equal([$"Issues found | {Folder}/stf-s1.xml"], Findings(report, "count"));
        // Unlike the other findings, the style check reports the path without the /0001 prefix,
        // along with the stylesheet href that does not resolve.
        Assert.Equal([$"Error | /{Folder}/STF_S2.xml: ../../util/style/missing.xsl"], Findings(report, "style"));
        // The leaf side of the finding is empty because the dup leaf has no version attribute; the
        // STF itself declares dtd-version 2.2.
        Assert.Equal([$"/0001/{Folder}/stf-s1.xml | Version in STF leaf in index.xml: / Version in STF:2.2"], Findings(report, "version"));
        Assert.Equal([$"/0001/{Folder}/STF_S2.xml | Invalid value: <category name=\"species\" info-type=\"ich\">martian</category>"], Findings(report, "values"));
    }

    /// <summary>The caller lists the STF leaves by ID (r_stf_leaf_ids), among them a delete leaf, which has no href.
    /// The href-reading checks skip it and check the other leaves; the completeness check may select the leaves' hrefs.</summary>
    [Fact]
    public void Stf_leaf_id_checks_skip_a_delete_leaf_and_read_ids_from_the_leaf()
    {
        // The same baseline as the first test: 0000 holds study S1.
        var app = new EctdApplication(Path.Combine(_harness.WorkFolder, "app"));
        app.WriteSequence("0000", [new Leaf("stf0", $"{Folder}/stf-s1.xml", Section: Studies, Content: Stf("S1", "Study 1", "human"))]);
        // The delete leaf has an empty href and refers back to 0000's stf0. dup repeats stf1's
        // href, stf3 is never written, and orphan.pdf is cited by no STF.
        app.WriteSequence("0001", [new Leaf("del", "", "delete", Studies, "../0000/index.xml#stf0"),
            new Leaf("stf1", $"{Folder}/stf-s2.xml", Section: Studies, Content: Stf("S2", "", "human")), new Leaf("dup", $"{Folder}/stf-s2.xml", Section: Studies, WriteFile: false),
            new Leaf("stf3", $"{Folder}/stf-s3.xml", Section: Studies, WriteFile: false), new Leaf("rep", $"{Folder}/s1-report.pdf", Section: Studies), new Leaf("orphan", $"{Folder}/orphan.pdf", Section: Studies)]);
        // Resolved per run to 0001's folder, as in the first test.
        var index = "{{r_sequence_path}}/index.xml";
        // Each xpath starts with the variable name r_stf_leaf_ids and a colon. The text after the
        // colon differs per rule: nothing, a //leaf path, a predicate that leaves out the PDFs, or
        // a predicate followed by an href step.
        var profile = _harness.WriteFile("profiles/stf-ids.xml", Profile(string.Concat(
            Rule("identify", IdentifySubmissionVersion, ("backbones", IchStf), ("check_transition_for", ""), ("parse_dtd", "false")),
            Rule("exists", FileExistence, ("xml_file", index), ("xpath", "r_stf_leaf_ids:"), ("parse_dtd", "false")),
            Rule("meta", MetaDataExistence, ("xml_file", index), ("xpath", "r_stf_leaf_ids://leaf"), ("xpath_metadata", "//study-identifier/title"), ("parse_dtd", "false")),
            Rule("count", ReferenceCount, ("xml_file", index), ("xpath", "r_stf_leaf_ids:"), ("parse_dtd", "false")),
            Rule("version", DtdVersionInLeaf, ("xml_file", index), ("xpath", "r_stf_leaf_ids:[not(contains(@xlink:href,'.pdf'))]"), ("parse_dtd", "false")),
            Rule("complete", ReferenceCompleteness, ("index_file", index), ("backbones", IchStf), ("xpath_stf_leaf", "r_stf_leaf_ids:[contains(@xlink:href,'.pdf')]/@xlink:href"), ("parse_dtd", "false"))), IchStf));

        // The colon-separated id list in the argument includes the delete leaf "del".
        var report = _harness.RunJob(profile, app.SequenceFolder("0001"), "/r_stf_leaf_ids:del:stf1:dup:stf3:rep:orphan").XmlReport;

        // "del" has no href, so it yields no finding here. Only stf3 is missing.
        Assert.Equal([$"Cannot find the file | {Folder}/stf-s3.xml"], Findings(report, "exists"));
        // stf1's STF has an empty study title, so its file stf-s2.xml is reported.
        Assert.Equal([$"Missing STF metadata | /0001/{Folder}/stf-s2.xml"], Findings(report, "meta"));
        Assert.Equal([$"Issues found | {Folder}/stf-s2.xml"], Findings(report, "count"));
        // The predicate leaves out rep and orphan. stf1 and dup share stf-s2.xml, and neither leaf
        // carries a version attribute.
        Assert.Equal([$"/0001/{Folder}/stf-s2.xml | Version in STF leaf in index.xml: / Version in STF:2.2"], Findings(report, "version"));
        // The href step in xpath_stf_leaf still lets the completeness check find orphan.pdf, which
        // no STF cites.
        Assert.Equal([$"Issues found | {Folder}/orphan.pdf [orphan]"], Findings(report, "complete"));
    }
}
