using Zalvavia.Workflow.Engine.Testing;
using Zalvavia.Workflow.Engine.Tests;
using Xunit;
using static Zalvavia.WorkflowExtensions.Tests.EctdApplication;

namespace Zalvavia.WorkflowExtensions.Tests;

/// <summary>eCTD Proofreader: FixMD5 rewrites the checksums that a previous report (XMLAnalysis's
/// checksum check) found wrong.</summary>
public class ProofreaderTests : IDisposable
{
    private const string FixMD5 = "B84FEA4C-0A5E-4677-AE73-1A464BC00F24";
    private const string ChecksumValue = "521600C3-7F0C-4240-984D-E98C4ADE6B8D";

    private readonly EngineHarness _harness = TestConfiguration.CreateHarness();

    public void Dispose() => _harness.Dispose();

    /// <summary>0001's leaf b has a wrong checksum, which 054's checksum check reports in its XML
    /// report (the snapshot); its regional m1 file changes after that check, and one of its delete
    /// leaves carries a checksum.</summary>
    [Fact]
    public void Job_fixes_reported_checksums_the_regional_leaf_and_index_md5()
    {
        var app = new EctdApplication(Path.Combine(_harness.WorkFolder, "app"));
        app.WriteSequence("0000", [new Leaf("a", "m2/a.pdf"), new Leaf("a2", "m2/a2.pdf")]);
        // b's provided checksum differs from its file's MD5, so the check reports it. del2 has an
        // empty href.
        var index = app.WriteSequence("0001", [new Leaf("b", "m2/b.pdf", Checksum: new string('0', 32)), new Leaf("del", "m2/a.pdf", "delete", ModifiedFile: "../0000/index.xml#a"),
            new Leaf("del2", "", "delete", ModifiedFile: "../0000/index.xml#a2")],
            regional: "<us-regional/>");
        // Adds a checksum to the del leaf directly in the XML. The fix must remove it, which shows
        // up as "Removed Checksums".
        var xml = File.ReadAllText(index).Replace("ID=\"del\" operation=\"delete\"", "ID=\"del\" operation=\"delete\" checksum=\"" + new string('1', 32) + "\"");
        File.WriteAllText(index, xml);
        var b = Md5(File.ReadAllBytes(Path.Combine(app.SequenceFolder("0001"), "m2", "b.pdf")));
        var check = _harness.WriteFile("profiles/md5.xml", Profile(Rule("md5", ChecksumValue, ("xml_file", "{{r_sequence_path}}/index.xml"), ("parse_dtd", "false"))));
        var checkRun = _harness.RunJob(check, app.SequenceFolder("0001"));
        // The report folder also holds profile.xml, and the one other XML file is the snapshot.
        var snapshot = Directory.EnumerateFiles(checkRun.ReportFolder, "*.xml").Single(path => !path.EndsWith("profile.xml"));
        Assert.Equal([$"/0001/index.xml: ID=[b] xlink:href=[m2/b.pdf] operation=[new] Title=[b] | Correct (calculated) checksum: {b} / Provided checksum: {new string('0', 32)}"], Findings(checkRun.XmlReport, "md5"));
        var regional = Path.Combine(app.SequenceFolder("0001"), "m1", "us", "us-regional.xml");
        // The regional file changes after the check, so the snapshot does not report it. Its
        // checksum still has to be recomputed by the fix.
        File.WriteAllText(regional, "<us-regional changed=\"yes\"/>");
        var profile = _harness.WriteFile("profiles/fix.xml", Profile(Rule("fix", FixMD5, ("backbone_id", "{{r_sequence_path}}/index.xml"), ("report_snapshot", snapshot), ("rule_with_findings", "md5"), ("ignore_dtd", "true"))));

        var report = _harness.RunJob(profile, app.SequenceFolder("0001")).XmlReport;

        var fixedIndex = File.ReadAllText(index);
        Assert.Contains($"checksum=\"{b}\"", fixedIndex);
        Assert.Contains($"checksum=\"{Md5(File.ReadAllBytes(regional))}\"", fixedIndex);
        Assert.DoesNotContain(new string('1', 32), fixedIndex);
        // index-md5.txt must be written after index.xml is rewritten, so it matches the fixed
        // index.
        Assert.Equal(Md5(File.ReadAllBytes(index)), File.ReadAllText(Path.Combine(app.SequenceFolder("0001"), "index-md5.txt")));
        // Findings come in this order: the reported leaves, the regional leaf, index-md5.txt, then
        // the removed checksums.
        Assert.Equal(["Fixed Checksums | /0001/index.xml: ID=[b] xlink:href=[m2/b.pdf] operation=[new] Title=[b]",
            "Fixed Checksums | /0001/index.xml: ID=[m1-us-0001] xlink:href=[m1/us/us-regional.xml] operation=[new] Title=[m1-us-0001]",
            "Fixed Checksums | /0001/index-md5.txt", "Removed Checksums | /0001/index.xml: del"], Findings(report, "fix"));
    }
}
