/*
 * Builds eCTD sequences with EctdApplication, writes JP regional or index XML into them, and runs
 * JP leaf and lifecycle rules on one sequence, passing the initial sequence number to the harness.
 * The first two tests check doc-content entries in m1/jp/jp-regional.xml for missing files,
 * checksums, modified-file references, operations and path lengths. The last two check that
 * cumulative index files repeat the leaves of earlier sequences. Rule, Profile, Findings and Md5
 * resolve through the static import of EctdApplication, and each finding list is compared whole
 * and in order.
 */
using System.Text;
using Zalvavia.Workflow.Engine.Testing;
using Zalvavia.Workflow.Engine.Tests;
using Xunit;
using static Zalvavia.WorkflowExtensions.Tests.EctdApplication;

namespace Zalvavia.WorkflowExtensions.Tests;

/// <summary>eCTD JP: leaf checks on a JP regional file (doc-content elements with jp:property values).</summary>
public class JpTests : IDisposable
{
    /// <summary>
    /// Action ids of the JP leaf checks and the lifecycle check, written in upper case.
    /// </summary>
    private const string HrefExistence = "2A8DB0BB-BA31-4366-9357-41D86A4A5F25", Checksum = "A7FEB4DC-534A-4E4F-AFEF-E76F49B03027",
        ModFileExistence = "2DF8C4DF-7409-4E8A-98AC-6EAD502071CB", ModFileProperties = "F8EBCF48-CBC8-49C9-8C06-A014428B31FE", PathLength = "EB9300ED-000D-4970-AE71-35CB81F992E8",
        M1AndIch = "9FAAFB8F-B975-4C6E-A8DE-4027B5AF10E7";

    /// <summary>
    /// The folder name and the file name have 23 characters each, 47 with the slash, so this path
    /// breaks the limits of 20, 20 and 40 used in the first test.
    /// </summary>
    private const string LongFile = "averyveryverylongfolder/long-file-name-here.pdf";

    /// <summary>
    /// Each test gets a fresh harness that Dispose releases.
    /// </summary>
    private readonly EngineHarness _harness = TestConfiguration.CreateHarness();

    public void Dispose() => _harness.Dispose();

    /// <summary>
    /// A null checksum or modified value leaves that property out, while title and operation are
    /// always written.
    /// </summary>
    private static string DocContent(string href, string title, string operation, string? checksum, string? modified = null) => $"""
        <jp:doc-content xlink:href="{href}"><jp:title>{title}</jp:title><jp:property name="operation">{operation}</jp:property>
        {(checksum == null ? "" : $"<jp:property name=\"checksum\">{checksum}</jp:property>")}{(modified == null ? "" : $"<jp:property name=\"modified\">{modified}</jp:property>")}</jp:doc-content>
        """;

    /// <summary>In 0001 (the initial sequence): missing.pdf does not exist, b.pdf has a wrong checksum,
    /// c.pdf replaces a file that does not exist (an operation other than new), and the long one breaks the length limits.</summary>
    [Fact]
    public void Job_reports_missing_files_checksums_modified_files_and_path_lengths()
    {
        var app = new EctdApplication(Path.Combine(_harness.WorkFolder, "app"));
        // Sequence 0001 with one m2 leaf supplies the folder that the JP files go into.
        app.WriteSequence("0001", [new Leaf("m2", "m2/m2.pdf")]);
        var jp = Path.Combine(app.SequenceFolder("0001"), "m1", "jp");
        var sums = new Dictionary<string, string>();
        // Each file's text is "content " followed by its name. Its checksum is computed by Md5 on
        // that text read back, so the sums written into the XML match the files.
        foreach (var file in new[] { "a.pdf", "b.pdf", "c.pdf", LongFile })
            sums[file] = Md5(Encoding.UTF8.GetBytes(File.ReadAllText(_harness.WriteFile(Path.Combine(jp, file), $"content {file}"))));
        // a.pdf is fully correct. missing.pdf is never written. b.pdf gets 32 zeros as its
        // checksum. c.pdf is a replace whose modified path leads to a file in 0000 that does not
        // exist.
        File.WriteAllText(Path.Combine(jp, "jp-regional.xml"), $"""
            <jp:jp-regional xmlns:jp="http://www.pmda.go.jp/ectd/jp" xmlns:xlink="http://www.w3c.org/1999/xlink"><jp:content-block param="m1/jp">
            {DocContent("a.pdf", "A", "new", sums["a.pdf"])}{DocContent("missing.pdf", "Missing", "new", new string('0', 32))}{DocContent("b.pdf", "B", "new", new string('0', 32))}
            {DocContent("c.pdf", "C", "replace", sums["c.pdf"], "../../../0000/m1/jp/gone.pdf")}{DocContent(LongFile, "Long", "new", sums[LongFile])}
            </jp:content-block></jp:jp-regional>
            """);
        // The engine variable for the folder of the sequence being checked, here 0001.
        var regional = "{{r_sequence_path}}/m1/jp/jp-regional.xml";
        var profile = _harness.WriteFile("profiles/jp.xml", Profile(string.Concat(
            Rule("href", HrefExistence, ("xml_file", regional)),
            Rule("md5", Checksum, ("xml_file", regional)),
            Rule("modexists", ModFileExistence, ("xml_file", regional), ("operations", "replace")),
            Rule("modprops", ModFileProperties, ("xml_file", regional), ("xpath", "//jp:doc-content")),
            Rule("length", PathLength, ("xml_file", regional), ("start_counting_after", "{{r_sequence_path_backslash}}"), ("max_value_path", "40"), ("max_value_folder", "20"), ("max_value_file", "20")))));

        // Setting the initial sequence number to 0001 makes this sequence the first one, and the
        // operation check depends on that.
        var report = _harness.RunJob(profile, app.SequenceFolder("0001"), "/initial_sequence_number:0001").XmlReport;

        // Only missing.pdf is reported, with the regional file's path and the entry's title.
        Assert.Equal([$"{jp}/jp-regional.xml | xlink:href=[missing.pdf] Title=[Missing]"], Findings(report, "href"));
        // missing.pdf also carries a zero checksum, yet only b.pdf appears among the checksum
        // findings.
        Assert.Equal([$"xlink:href=[b.pdf] operation=[new] Title=[B] | Correct (calculated) checksum: {sums["b.pdf"]} / Provided checksum: {new string('0', 32)}"], Findings(report, "md5"));
        // c.pdf is the only entry with operation replace, the operation the rule lists.
        Assert.Equal(["The referenced file was not found | modified: ../../../0000/m1/jp/gone.pdf (xlink:href:c.pdf)"], Findings(report, "modexists"));
        // A replace in the initial sequence is refused, while the new entries pass.
        Assert.Equal(["The operation in the initial sequence must be new | xlink:href=[c.pdf] operation=[replace] Title=[C]"], Findings(report, "modprops"));
        // Path 47 > 40, folder averyveryverylongfolder 23 > 20, file long-file-name-here.pdf 23 >
        // 20.
        Assert.Equal([$"The path exceeds the maximum length | {LongFile}", $"The folder name exceeds the maximum length | {LongFile} [averyveryverylongfolder]",
            $"The file name exceeds the maximum length | {LongFile}"], Findings(report, "length"));
    }

    /// <summary>Two leaves refer to modified files that do not exist: an empty operations list checks every
    /// leaf, and a listed operation counts with the spaces after the comma.</summary>
    [Fact]
    public void Modified_file_check_takes_an_empty_or_spaced_operations_list()
    {
        var app = new EctdApplication(Path.Combine(_harness.WorkFolder, "app"));
        app.WriteSequence("0001", [new Leaf("m2", "m2/m2.pdf")]);
        var jp = Path.Combine(app.SequenceFolder("0001"), "m1", "jp");
        // Each file's text is its own name, so the checksums match and only the modified
        // references can fail.
        var sums = new[] { "a.pdf", "b.pdf" }.ToDictionary(file => file, file => Md5(Encoding.UTF8.GetBytes(File.ReadAllText(_harness.WriteFile(Path.Combine(jp, file), file)))));
        // a.pdf is new and b.pdf is a replace; both name modified files that were never written.
        File.WriteAllText(Path.Combine(jp, "jp-regional.xml"), $"""
            <jp:jp-regional xmlns:jp="http://www.pmda.go.jp/ectd/jp" xmlns:xlink="http://www.w3c.org/1999/xlink"><jp:content-block param="m1/jp">
            {DocContent("a.pdf", "A", "new", sums["a.pdf"], "gone-a.pdf")}{DocContent("b.pdf", "B", "replace", sums["b.pdf"], "gone-b.pdf")}
            </jp:content-block></jp:jp-regional>
            """);
        var regional = "{{r_sequence_path}}/m1/jp/jp-regional.xml";
        // An empty operations list and "new, replace", written with a space, must each select both
        // entries.
        var profile = _harness.WriteFile("profiles/jp-operations.xml", Profile(string.Concat(
            Rule("all", ModFileExistence, ("xml_file", regional), ("operations", "")),
            Rule("listed", ModFileExistence, ("xml_file", regional), ("operations", "new, replace")))));

        var report = _harness.RunJob(profile, app.SequenceFolder("0001"), "/initial_sequence_number:0001").XmlReport;

        // Both rules must report the same two findings, in entry order.
        string[] both = ["The referenced file was not found | modified: gone-a.pdf (xlink:href:a.pdf)", "The referenced file was not found | modified: gone-b.pdf (xlink:href:b.pdf)"];
        Assert.Equal(both, Findings(report, "all"));
        Assert.Equal(both, Findings(report, "listed"));
    }

    /// <summary>JP index files are cumulative: 0001 repeats 0000's leaves a, b (b with another title) but not d,
    /// and adds c pointing into 0000.</summary>
    [Fact]
    public void Cumulative_index_keeps_earlier_leaves_unchanged_and_new_ones_in_the_sequence()
    {
        var app = new EctdApplication(Path.Combine(_harness.WorkFolder, "app"));
        // Sequence 0000 writes leaves a, b and d under its own m2 folder.
        app.WriteSequence("0000", [new Leaf("a", "../0000/m2/a.pdf", Content: "A"), new Leaf("b", "../0000/m2/b.pdf", Content: "B"), new Leaf("d", "../0000/m2/d.pdf", Content: "D")]);
        // 0001 refers back to 0000's a and b without writing them again, retitles b, adds c with
        // an href into 0000, and drops d.
        app.WriteSequence("0001", [new Leaf("a", "../0000/m2/a.pdf", Content: "A", WriteFile: false), new Leaf("b", "../0000/m2/b.pdf", Content: "B", WriteFile: false, Title: "B changed"),
            new Leaf("c", "../0000/m2/c.pdf", Content: "C")]);
        var profile = _harness.WriteFile("profiles/jp-lcm.xml", Profile(Rule("lcm", M1AndIch, ("xml_file", "{{r_sequence_path}}/index.xml"))));

        // With 0000 as the initial sequence, 0001 is a later sequence whose leaves are compared
        // with those of 0000.
        var report = _harness.RunJob(profile, app.SequenceFolder("0001"), "/initial_sequence_number:0000").XmlReport;

        // The index-path prefix is stripped from each finding before the compare. Leaf a is
        // unchanged and gives no finding.
        Assert.Equal(["B changed: The title does not match the one in the current sequence", "c: ../0000/m2/c.pdf - The href must point to the current sequence",
            "d: ../0000/m2/d.pdf - The reference is missing in the current sequence"], Findings(report, "lcm").Select(f => f.Replace(app.IndexFile("0001") + " | ", "")));
    }

    /// <summary>The JP regional index is cumulative too, its content blocks naming their param with the jp prefix:
    /// 0001 repeats 0000's a but not d.</summary>
    [Fact]
    public void Cumulative_regional_index_with_prefixed_param_keeps_earlier_entries()
    {
        var app = new EctdApplication(Path.Combine(_harness.WorkFolder, "app"));
        // Every entry points into ../0000/m1 and carries operation new, an md5 checksum type, and
        // the Md5 of its own id.
        string Entry(string id) => $"""
            <jp:doc-content ID="{id}" xlink:href="../0000/m1/{id}.pdf"><jp:title>{id}</jp:title><jp:property name="operation" info-type="jp-regional-m1-toc">new</jp:property>
            <jp:property name="checksum" info-type="jp-regional-m1-toc">{Md5(Encoding.UTF8.GetBytes(id))}</jp:property><jp:property name="checksum-type" info-type="jp-regional-m1-toc">md5</jp:property></jp:doc-content>
            """;
        // 0000 lists a and d; 0001 lists only a.
        foreach (var (sequence, entries) in new[] { ("0000", Entry("a") + Entry("d")), ("0001", Entry("a")) })
            _harness.WriteFile(Path.Combine(app.SequenceFolder(sequence), "jp-regional-index.xml"), $"""
                <jp:jp-regional-index xmlns:jp="http://www.pmda.go.jp/ectd/jp" xmlns:xlink="http://www.w3c.org/1999/xlink"><jp:content-block jp:param="m1">{entries}</jp:content-block></jp:jp-regional-index>
                """);
        var profile = _harness.WriteFile("profiles/jp-regional-lcm.xml", Profile(Rule("lcm", M1AndIch, ("xml_file", "{{r_sequence_path}}/jp-regional-index.xml"))));

        var report = _harness.RunJob(profile, app.SequenceFolder("0001"), "/initial_sequence_number:0000").XmlReport;

        // d is the only entry that was dropped, and the content block's prefixed jp:param does not
        // stop the comparison.
        Assert.Equal(["d: ../0000/m1/d.pdf - The reference is missing in the current sequence"],
            Findings(report, "lcm").Select(f => f.Replace(Path.Combine(app.SequenceFolder("0001"), "jp-regional-index.xml") + " | ", "")));
    }
}
