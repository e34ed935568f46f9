/*
 * Writes small eCTD applications to disk and runs profiles of the eCTD extension's rules against a
 * single sequence folder. The checks cover report findings and the result files the rules write.
 * The first test chains a folder check, a sequence listing, a leaf id lookup by href and two
 * file-reference resolutions. The second covers unpadded eCTD 4 sequence numbers, and the theory
 * covers two faulty sequence folders. SequenceRule keeps the sequence rule's parameters identical
 * across the tests.
 */
using System.Xml.Linq;
using Zalvavia.Workflow.Engine.Testing;
using Zalvavia.Workflow.Engine.Tests;
using Xunit;
using static Zalvavia.WorkflowExtensions.Tests.EctdApplication;

namespace Zalvavia.WorkflowExtensions.Tests;

/// <summary>eCTD: application folder and sequence numbers, leaf ids by href, file references.</summary>
public class EctdTests : IDisposable
{
    // ActionIds of eCTD
    private const string CheckAppFolder = "55dfcefd-8584-43cf-87f5-498aa969a3a9";
    private const string CheckSequenceNumber = "5aa429e2-9ac2-4a6f-adb8-6d7415f94763";
    private const string GetLeafIDByHREF = "277c1337-fcd1-4031-9b4c-c5b114b0a280";
    private const string ResolveFileReference = "610feedd-dd14-46f9-a091-8e88ed8a2eec";

    private readonly EngineHarness _harness = TestConfiguration.CreateHarness();

    public void Dispose() => _harness.Dispose();

    /// <summary>
    /// The file argument is the rule's result file. The theory passes an empty string because it
    /// reads only findings.
    /// </summary>
    private static string SequenceRule(string file) => Rule("sequence", CheckSequenceNumber, ("save_previous_sequences", ""), ("save_next_sequences", ""), ("save_result_to_file", file));

    [Fact]
    public void Job_lists_sequences_finds_leaf_ids_and_resolves_references()
    {
        var app = new EctdApplication(Path.Combine(_harness.WorkFolder, "app"));
        app.WriteSequence("0000", [new Leaf("a", "m2/a.pdf")]);
        // a1 replaces a by pointing its href into 0000 and writes no file of its own, so this href
        // only resolves against 0000's folder.
        app.WriteSequence("0001", [new Leaf("a1", "../0000/m2/a.pdf", "replace", ModifiedFile: "../0000/index.xml#a", WriteFile: false), new Leaf("b", "m2/b.pdf")]);
        app.WriteSequence("0002", [new Leaf("c", "m2/c.pdf")]);
        string sequences = Path.Combine(_harness.WorkFolder, "sequences.xml"), leafIds = Path.Combine(_harness.WorkFolder, "leaf-ids.txt");
        // file_path holds two paths separated by "|". The first goes through the application path
        // into 0000 and the second goes through the current sequence; the ids expected later
        // follow this order.
        var profile = _harness.WriteFile("profiles/ectd.xml", Profile(string.Concat(
            Rule("folder", CheckAppFolder),
            SequenceRule(sequences),
            Rule("leaf", GetLeafIDByHREF, ("backbone_id", "{{r_sequence_path}}/index.xml"), ("file_path", "{{r_app_path}}/0000/m2/a.pdf|{{r_sequence_path}}/m2/b.pdf"), ("base_path", "{{r_sequence_path}}"),
                ("save_result_to_var", ""), ("save_result_to_file", leafIds), ("save_success_to", ""), ("save_error_to", ""), ("report_error", "true")),
            Rule("resolve", ResolveFileReference, ("file_path", "../0000/m2/a.pdf"), ("base_path", "{{r_sequence_path}}"), ("check_existence", "true"), ("report_result", "true"), ("save_result_to", "")),
            Rule("missing", ResolveFileReference, ("file_path", "../0000/m2/b.pdf"), ("base_path", "{{r_sequence_path}}"), ("check_existence", "true"), ("report_result", "true"), ("save_result_to", "")))));

        // Running on 0001 gives it one sequence before it and one after it.
        var run = _harness.RunJob(profile, app.SequenceFolder("0001"));

        Assert.True(run.Completed, run.Output);
        var report = run.XmlReport;
        Assert.Empty(Findings(report, "folder"));
        Assert.Empty(Findings(report, "sequence"));
        // The listing leaves out the sequence being checked, so a run on 0001 yields 0000 and
        // 0002.
        Assert.Equal(["0000", "0002"], XDocument.Load(sequences).Root!.Elements("sequence").Select(sequence => (string?)sequence.Attribute("number")));
        // 0000's a.pdf maps to a1, the 0001 leaf whose href reaches it, and b.pdf maps to b.
        Assert.Equal(["a1", "b"], File.ReadAllLines(leafIds));
        Assert.Equal([$"../0000/m2/a.pdf | {app.Folder}/0000/m2/a.pdf"], Findings(report, "resolve"));
        // b.pdf exists only in 0001, so resolving it under 0000 reports the absolute path as
        // missing.
        Assert.Equal([$"File does not exist | {app.Folder}/0000/m2/b.pdf"], Findings(report, "missing"));
    }

    [Fact]
    public void Ectd4_sequence_check_saves_short_sequence_folders_to_its_result_file()
    {
        var app = new EctdApplication(Path.Combine(_harness.WorkFolder, "app"));
        // eCTD 4 sequence folders are written without zero padding.
        foreach (var sequence in new[] { "1", "2", "3" })
            app.WriteSequence(sequence, [new Leaf("a" + sequence, "m2/a.pdf")]);
        var sequences = Path.Combine(_harness.WorkFolder, "sequences.xml");
        var profile = _harness.WriteFile("profiles/ectd.xml", Profile(Rule("sequence", CheckSequenceNumber, ("is_ectd4", "true"), ("save_previous_sequences", ""), ("save_next_sequences", ""), ("save_result_to_file", sequences))));

        var run = _harness.RunJob(profile, app.SequenceFolder("2"));

        Assert.True(run.Completed, run.Output);
        Assert.Equal(["1", "3"], XDocument.Load(sequences).Root!.Elements("sequence").Select(sequence => (string?)sequence.Attribute("number")));
    }

    /// <summary>A sequence folder that is not a number, or a later sequence without earlier ones.</summary>
    [Theory]
    [InlineData("draft", "The sequence folder name is not numeric")]
    [InlineData("0003", "The sequence is not the initial sequence")]
    public void Sequence_check_reports_a_faulty_sequence_folder(string sequence, string finding)
    {
        var app = new EctdApplication(Path.Combine(_harness.WorkFolder, "app"));
        app.WriteSequence(sequence, [new Leaf("a", "m2/a.pdf")]);
        var profile = _harness.WriteFile("profiles/ectd.xml", Profile(SequenceRule("")));

        var run = _harness.RunJob(profile, app.SequenceFolder(sequence));

        // The finding's subject is the sequence folder. "draft" is not numeric, and "0003" is
        // written alone, with no earlier sequence beside it.
        Assert.Equal([$"{app.SequenceFolder(sequence)} | {finding}"], Findings(run.XmlReport, "sequence"));
    }
}
