/*
 * Tests a job that rewrites checksums in eCTD sequence files using findings from an earlier
 * report. Each test first builds a sequence on disk under the harness work folder. It then runs a
 * checksum-check profile whose XML report becomes the snapshot. Next it may edit files between the
 * two runs, and finally runs a fix profile that names that snapshot and the rule whose findings it
 * reads. The assertions check the rewritten file text and the findings the fix run reports. The JP
 * tests share one helper that builds the regional file and its snapshot, and another that runs the
 * fix.
 */
using System.Text;
using Zalvavia.Workflow.Engine.Testing;
using Zalvavia.Workflow.Engine.Tests;
using Xunit;
using static Zalvavia.WorkflowExtensions.Tests.EctdApplication;

namespace Zalvavia.WorkflowExtensions.Tests;

/// <summary>eCTD Proofreader: FixMD5 rewrites the checksums that a previous report (XMLAnalysis's
/// checksum check) found wrong.</summary>
public class ProofreaderTests : IDisposable
{
    /// <summary>
    /// Passed to Rule after the rule name: FixMD5 for the fix rule, the other two for the index
    /// checksum check and the JP regional checksum check that produce the snapshot.
    /// </summary>
    private const string FixMD5 = "B84FEA4C-0A5E-4677-AE73-1A464BC00F24";
    private const string ChecksumValue = "521600C3-7F0C-4240-984D-E98C4ADE6B8D";
    private const string JpChecksum = "A7FEB4DC-534A-4E4F-AFEF-E76F49B03027";

    /// <summary>
    /// xUnit builds a new class instance per test, so each Fact gets its own harness, released by
    /// Dispose.
    /// </summary>
    private readonly EngineHarness _harness = TestConfiguration.CreateHarness();

    public void Dispose() => _harness.Dispose();

    /// <summary>0001's leaf b has a wrong checksum, which 054's checksum check reports in its XML
    /// report (the snapshot); its regional m1 file changes after that check, and one of its delete
    /// leaves carries a checksum.</summary>
    [Fact]
    public void Job_fixes_reported_checksums_the_regional_leaf_and_index_md5()
    {
        var app = new EctdApplication(Path.Combine(_harness.WorkFolder, "app"));
        // Sequence 0000 gives 0001's delete leaves their targets, ../0000/index.xml#a and #a2.
        app.WriteSequence("0000", [new Leaf("a", "m2/a.pdf"), new Leaf("a2", "m2/a2.pdf")]);
        // b carries 32 zeros, which cannot match b.pdf's computed checksum, so the check reports
        // it; del2 has an empty href.
        var index = app.WriteSequence("0001", [new Leaf("b", "m2/b.pdf", Checksum: new string('0', 32)), new Leaf("del", "m2/a.pdf", "delete", ModifiedFile: "../0000/index.xml#a"),
            new Leaf("del2", "", "delete", ModifiedFile: "../0000/index.xml#a2")],
            regional: "<us-regional/>");
        // The delete leaf del gets a checksum of 32 ones, which the fix run must strip and report
        // as "Removed Checksums".
        var xml = File.ReadAllText(index).Replace("ID=\"del\" operation=\"delete\"", "ID=\"del\" operation=\"delete\" checksum=\"" + new string('1', 32) + "\"");
        File.WriteAllText(index, xml);
        var b = Md5(File.ReadAllBytes(Path.Combine(app.SequenceFolder("0001"), "m2", "b.pdf")));
        // The check reads index.xml through the r_sequence_path placeholder with DTD parsing off.
        var check = _harness.WriteFile("profiles/md5.xml", Profile(Rule("md5", ChecksumValue, ("xml_file", "{{r_sequence_path}}/index.xml"), ("parse_dtd", "false"))));
        var checkRun = _harness.RunJob(check, app.SequenceFolder("0001"));
        // The snapshot is the report folder's single XML file other than profile.xml; Single
        // throws if there are none or several.
        var snapshot = Directory.EnumerateFiles(checkRun.ReportFolder, "*.xml").Single(path => !path.EndsWith("profile.xml"));
        // Only b is reported before the fix, so the regional leaf below is fixed without any
        // finding for it in the snapshot.
        Assert.Equal([$"/0001/index.xml: ID=[b] xlink:href=[m2/b.pdf] operation=[new] Title=[b] | Correct (calculated) checksum: {b} / Provided checksum: {new string('0', 32)}"], Findings(checkRun.XmlReport, "md5"));
        var regional = Path.Combine(app.SequenceFolder("0001"), "m1", "us", "us-regional.xml");
        // The regional file changes after the check, so its checksum in index.xml is now stale;
        // the fix still rewrites it, listed as leaf m1-us-0001.
        File.WriteAllText(regional, "<us-regional changed=\"yes\"/>");
        // The fix reads the md5 rule's findings from the snapshot and rewrites the index named by
        // backbone_id.
        var profile = _harness.WriteFile("profiles/fix.xml", Profile(Rule("fix", FixMD5, ("backbone_id", "{{r_sequence_path}}/index.xml"), ("report_snapshot", snapshot), ("rule_with_findings", "md5"), ("ignore_dtd", "true"))));

        var report = _harness.RunJob(profile, app.SequenceFolder("0001")).XmlReport;

        var fixedIndex = File.ReadAllText(index);
        Assert.Contains($"checksum=\"{b}\"", fixedIndex);
        Assert.Contains($"checksum=\"{Md5(File.ReadAllBytes(regional))}\"", fixedIndex);
        Assert.DoesNotContain(new string('1', 32), fixedIndex);
        // index-md5.txt must equal the checksum of the final index.xml, so it reflects every
        // rewrite above.
        Assert.Equal(Md5(File.ReadAllBytes(index)), File.ReadAllText(Path.Combine(app.SequenceFolder("0001"), "index-md5.txt")));
        // Findings come in this order: fixed leaves, then index-md5.txt, then removed delete-leaf
        // checksums.
        Assert.Equal(["Fixed Checksums | /0001/index.xml: ID=[b] xlink:href=[m2/b.pdf] operation=[new] Title=[b]",
            "Fixed Checksums | /0001/index.xml: ID=[m1-us-0001] xlink:href=[m1/us/us-regional.xml] operation=[new] Title=[m1-us-0001]",
            "Fixed Checksums | /0001/index-md5.txt", "Removed Checksums | /0001/index.xml: del"], Findings(report, "fix"));
    }

    /// <summary>b's ID changes after the check, so the finding matches no leaf: it is not reported as fixed.</summary>
    [Fact]
    public void Finding_that_matches_no_leaf_is_not_reported_as_fixed()
    {
        var app = new EctdApplication(Path.Combine(_harness.WorkFolder, "app"));
        var index = app.WriteSequence("0001", [new Leaf("b", "m2/b.pdf", Checksum: new string('0', 32))], regional: "<us-regional/>");
        var check = _harness.WriteFile("profiles/md5.xml", Profile(Rule("md5", ChecksumValue, ("xml_file", "{{r_sequence_path}}/index.xml"), ("parse_dtd", "false"))));
        var snapshot = Directory.EnumerateFiles(_harness.RunJob(check, app.SequenceFolder("0001")).ReportFolder, "*.xml").Single(path => !path.EndsWith("profile.xml"));
        // After the rename, the snapshot's finding for ID b points at no leaf in the index.
        File.WriteAllText(index, File.ReadAllText(index).Replace("ID=\"b\"", "ID=\"b2\""));
        var profile = _harness.WriteFile("profiles/fix.xml", Profile(Rule("fix", FixMD5, ("backbone_id", "{{r_sequence_path}}/index.xml"), ("report_snapshot", snapshot), ("rule_with_findings", "md5"), ("ignore_dtd", "true"))));

        var report = _harness.RunJob(profile, app.SequenceFolder("0001")).XmlReport;

        // Only index-md5.txt is rewritten, and b2 keeps its 32 zeros.
        Assert.Equal(["Fixed Checksums | /0001/index-md5.txt"], Findings(report, "fix"));
        Assert.Contains($"checksum=\"{new string('0', 32)}\"", File.ReadAllText(index));
    }

    /// <summary>A JP regional file in 0001 whose content block names its param by <paramref name="paramAttribute"/>: b.pdf with
    /// a wrong checksum, which the JP checksum check reports in its XML report (the snapshot), and a delete entry with
    /// a checksum. Returns the regional file, the snapshot and b.pdf's checksum.</summary>
    private (string Regional, string Snapshot, string B) JpRegionalWithChecksumFinding(string paramAttribute)
    {
        var app = new EctdApplication(Path.Combine(_harness.WorkFolder, "app"));
        app.WriteSequence("0001", [new Leaf("m2", "m2/m2.pdf")]);
        // The expected checksum is taken over the UTF-8 bytes of the text read back from b.pdf,
        // the path WriteFile returns.
        var b = Md5(Encoding.UTF8.GetBytes(File.ReadAllText(_harness.WriteFile(Path.Combine(app.SequenceFolder("0001"), "m1", "jp", "b.pdf"), "content b"))));
        // The second doc-content has no href, with operation delete and a checksum of 32 ones.
        var regional = _harness.WriteFile(Path.Combine(app.SequenceFolder("0001"), "m1", "jp", "jp-regional.xml"), $"""
            <jp:jp-regional xmlns:jp="http://www.pmda.go.jp/ectd/jp" xmlns:xlink="http://www.w3c.org/1999/xlink"><jp:content-block {paramAttribute}="m1/jp">
            <jp:doc-content xlink:href="b.pdf"><jp:title>B</jp:title><jp:property name="operation">new</jp:property><jp:property name="checksum">{new string('0', 32)}</jp:property></jp:doc-content>
            <jp:doc-content><jp:title>Gone</jp:title><jp:property name="operation">delete</jp:property><jp:property name="checksum">{new string('1', 32)}</jp:property></jp:doc-content>
            </jp:content-block></jp:jp-regional>
            """);
        var check = _harness.WriteFile("profiles/jp-md5.xml", Profile(Rule("md5", JpChecksum, ("xml_file", "{{r_sequence_path}}/m1/jp/jp-regional.xml"))));
        // This run also passes /initial_sequence_number:0001 to the job.
        var checkRun = _harness.RunJob(check, app.SequenceFolder("0001"), "/initial_sequence_number:0001");
        // The JP finding has no file prefix or ID, only href, operation and title.
        Assert.Equal([$"xlink:href=[b.pdf] operation=[new] Title=[B] | Correct (calculated) checksum: {b} / Provided checksum: {new string('0', 32)}"], Findings(checkRun.XmlReport, "md5"));
        return (regional, Directory.EnumerateFiles(checkRun.ReportFolder, "*.xml").Single(path => !path.EndsWith("profile.xml")), b);
    }

    /// <summary>
    /// Writes the fix profile with backbone_id set to the regional path itself rather than a
    /// placeholder, runs it, and returns the fix rule's findings.
    /// </summary>
    private string[] FixRegional(string regional, string snapshot)
    {
        var profile = _harness.WriteFile("profiles/jp-fix.xml", Profile(Rule("fix", FixMD5, ("backbone_id", regional), ("report_snapshot", snapshot), ("rule_with_findings", "md5"), ("ignore_dtd", "true"))));
        // Three GetDirectoryName calls go from .../0001/m1/jp/jp-regional.xml to .../0001/m1/jp,
        // then .../0001/m1, then .../0001, so the job runs on the sequence folder.
        return Findings(_harness.RunJob(profile, Path.GetDirectoryName(Path.GetDirectoryName(Path.GetDirectoryName(regional)))!).XmlReport, "fix");
    }

    /// <summary>b's title changes after the check, so its finding matches no checksum: the delete entry's checksum is still removed.</summary>
    [Fact]
    public void Regional_finding_without_its_checksum_entry_leaves_the_other_fixes()
    {
        var (regional, snapshot, _) = JpRegionalWithChecksumFinding("param");
        // With the title changed, the finding's Title=[B] no longer matches any entry.
        File.WriteAllText(regional, File.ReadAllText(regional).Replace("<jp:title>B</jp:title>", "<jp:title>B changed</jp:title>"));

        // The removal of the delete entry's checksum is still reported, with a space before the
        // colon, unlike the index form.
        Assert.Equal(["Removed Checksums | /0001/m1/jp/jp-regional.xml : Gone"], FixRegional(regional, snapshot));
        Assert.DoesNotContain(new string('1', 32), File.ReadAllText(regional));
    }

    /// <summary>
    /// With nothing edited after the check, b's entry is fixed and the delete entry's checksum is
    /// removed.
    /// </summary>
    [Fact]
    public void Regional_checksum_finding_is_fixed()
    {
        var (regional, snapshot, b) = JpRegionalWithChecksumFinding("param");

        Assert.Equal(["Fixed Checksums | xlink:href=[b.pdf] operation=[new] Title=[B]", "Removed Checksums | /0001/m1/jp/jp-regional.xml : Gone"], FixRegional(regional, snapshot));
        // The new checksum is written as the text of the checksum property element.
        Assert.Contains($"<jp:property name=\"checksum\">{b}</jp:property>", File.ReadAllText(regional));
    }

    /// <summary>As above, the content block naming its param with the jp prefix.</summary>
    [Fact]
    public void Regional_checksum_finding_is_fixed_in_a_block_with_prefixed_param()
    {
        // The content block's attribute is jp:param instead of unprefixed param; both forms give
        // the same findings and rewrite.
        var (regional, snapshot, b) = JpRegionalWithChecksumFinding("jp:param");

        Assert.Equal(["Fixed Checksums | xlink:href=[b.pdf] operation=[new] Title=[B]", "Removed Checksums | /0001/m1/jp/jp-regional.xml : Gone"], FixRegional(regional, snapshot));
        Assert.Contains($"<jp:property name=\"checksum\">{b}</jp:property>", File.ReadAllText(regional));
    }
}
