using Zalvavia.Workflow.Engine.Testing;
using Zalvavia.Workflow.Engine.Tests;
using Xunit;
using static Zalvavia.WorkflowExtensions.Tests.EctdApplication;

namespace Zalvavia.WorkflowExtensions.Tests;

/// <summary>054 eCTD XMLAnalysis: backbone checks over a two-sequence application.</summary>
public class XmlAnalysisTests : IDisposable
{
    // ActionIds of 054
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
    private const string CheckElementHistory = "2c86a49e-1305-40aa-85bd-c7cf770e150a";
    private const string CheckTransition = "570d9ffb-ef8c-46dd-898b-e31b7fdbee99";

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
        var app = new EctdApplication(Path.Combine(_harness.WorkFolder, "app"));
        var initial = app.WriteSequence("0000", [new Leaf("a", "m2/a.pdf"), new Leaf("b", "m3/b.pdf", Section: "m3-quality")], dtdReference: "http://www.ich.org/ectd/ich-ectd-3-2.dtd");
        File.WriteAllText(initial, File.ReadAllText(initial).Replace("util/style/ectd-2-0.xsl", "util/style/ECTD-2-0.xsl"));
        app.WriteSequence("0001", [
            new Leaf("a1", "m2/a.pdf", "replace", ModifiedFile: "../0000/index.xml#a"),
            new Leaf("b1", "m2/b.pdf", "replace", ModifiedFile: "../0000/index.xml#nope"),
            new Leaf("c", "m2/c.pdf", WriteFile: false),
            new Leaf("d", "m2/d.pdf", Checksum: "00000000000000000000000000000000"),
            new Leaf("e", "m2/E File.pdf"),
            new Leaf("f", "m2/f.pdf", "remove"),
            new Leaf("g", "m2/a-much-too-long-file-name.pdf")]);
        const string dtd = @"^util/dtd/ich-ectd-3-2\.dtd$", style = @"^util/style/ectd-2-0\.xsl$", initialIndex = "{{r_app_path}}/0000/index.xml";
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

        var run = _harness.RunJob(profile, app.SequenceFolder("0001"), "/r_offline_validation:true");

        Assert.True(run.Completed, run.Output);
        var report = run.XmlReport;
        Assert.Equal([$"Identified XML files in the sequence0001 | ICH eCTD 3.2 index - {app.IndexFile("0001")}", $"0000 | ICH eCTD 3.2 index - {initial}"], Findings(report, "identify"));
        Assert.Empty(Findings(report, "dtd"));
        Assert.Equal([@"DTD Reference | http://www.ich.org/ectd/ich-ectd-3-2.dtd : Invalid DTD path: util/dtd/ich-ectd-3-2.dtd"], Findings(report, "dtd0"));
        Assert.Empty(Findings(report, "style"));
        Assert.Equal(["Stylesheet Reference | util/style/ECTD-2-0.xsl : Invalid stylesheet path (case differs): util/style/ectd-2-0.xsl"], Findings(report, "style0"));
        Assert.Equal(["/0001/index.xml | ID=[c] xlink:href=[m2/c.pdf] operation=[new] Title=[c]"], Findings(report, "href"));
        var md5 = Assert.Single(Findings(report, "md5"));
        Assert.StartsWith($"/0001/index.xml: ID=[d] xlink:href=[m2/d.pdf] operation=[new] Title=[d] | Correct (calculated) checksum: {Md5("content of 0001/m2/d.pdf"u8.ToArray())} / ", md5);
        Assert.Equal(["index.xml - Invalid characters in the reference | m2/E File.pdf"], Findings(report, "syntax"));
        Assert.Equal(["The file name exceeds the maximum length | app/0001/m2/a-much-too-long-file-name.pdf"], Findings(report, "length"));
        Assert.Single(Findings(report, "modfile"), finding => finding.StartsWith("The referenced leaf was not found | /0001/index.xml : ../0000/index.xml#nope - ID=[b1] xlink:href=[m2/b.pdf] operation=[replace]"));
        Assert.Equal(["Compared with the initial sequence 0000 | [a] / [a1]"], Findings(report, "values"));
        Assert.Equal(["Invalid history between sequence 0000 and sequence 0001 | ectd:ectd[1]/m3-quality[1]"], Findings(report, "elements"));
        Assert.Equal(["/0001/index.xml | Line 21, column 18: 'remove' is not in the enumeration list."], Findings(report, "valid"));
    }

    /// <summary>
    /// Offline, 0000's DTD at an unmapped web address is refused, so 0000 cannot be loaded; the
    /// profile allows another backbone only, so 0001's ICH index is found but inappropriate.
    /// </summary>
    [Fact]
    public void Identification_reports_unloadable_and_not_allowed_index_files()
    {
        var app = new EctdApplication(Path.Combine(_harness.WorkFolder, "app"));
        var initial = app.WriteSequence("0000", [new Leaf("a", "m2/a.pdf")], dtdReference: "http://www.example.org/unmapped.dtd");
        app.WriteSequence("0001", [new Leaf("b", "m2/b.pdf")]);
        var profile = _harness.WriteFile("profiles/identify.xml", Profile(
            Rule("identify", IdentifySubmissionVersion, ("backbones", ""), ("include_history", "true"), ("check_transition_for", ""), ("parse_dtd", "true")), "some-other-backbone"));

        var run = _harness.RunJob(profile, app.SequenceFolder("0001"), "/r_offline_validation:true");

        var findings = Findings(run.XmlReport, "identify");
        Assert.Equal(2, findings.Length);
        Assert.StartsWith($"Cannot load the file {initial} | ", findings[0]);
        Assert.EndsWith("/Offline validation: 'http://www.example.org/unmapped.dtd' is not mapped to a local file.", findings[0]);
        Assert.Equal($"Identified XML files not appropriate for the sequence0001 | ICH eCTD 3.2 index - {app.IndexFile("0001")}", findings[1]);
    }

    /// <summary>0001 goes back from the 3.2 index of 0000 to 3.1: a transition error for both checks.</summary>
    [Fact]
    public void Going_back_to_an_older_index_version_is_a_transition_error()
    {
        var app = new EctdApplication(Path.Combine(_harness.WorkFolder, "app"));
        app.WriteSequence("0000", [new Leaf("a", "m2/a.pdf")]);
        var current = app.WriteSequence("0001", [new Leaf("b", "m2/b.pdf")]);
        File.WriteAllText(current, File.ReadAllText(current).Replace("dtd-version=\"3.2\"", "dtd-version=\"3.1\""));
        var profile = _harness.WriteFile("profiles/transition.xml", Profile(string.Concat(
            Rule("identify", IdentifySubmissionVersion, ("backbones", "ich_ectd"), ("include_history", "false"), ("check_transition_for", "ich_ectd"), ("parse_dtd", "false")),
            Rule("transition", CheckTransition, ("check_transition_for", "ich_ectd"))), Ich, "ich_ectd_3-1"));

        var run = _harness.RunJob(profile, app.SequenceFolder("0001"));

        var report = run.XmlReport;
        const string error = "Not allowed transition between backbone versions | Not allowed transition from ICH eCTD 3.2 index in sequence 0000";
        Assert.Contains(error, Findings(report, "identify"));
        Assert.Equal([error], Findings(report, "transition"));
    }
}
