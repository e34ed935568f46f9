/*
 * Builds a three-sequence eCTD application whose leaves are deleted, appended to and replaced in
 * faulty ways, then runs one CheckLifeCycle rule per pattern against the last sequence with deep
 * checking on. Each rule's findings are compared with the one fault the test plants for that
 * pattern. Modify builds the leaves that point back through a modified-file link, and Finding
 * strips the subject from each reported finding text.
 */
using Zalvavia.Workflow.Engine.Testing;
using Zalvavia.Workflow.Engine.Tests;
using Xunit;
using static Zalvavia.WorkflowExtensions.Tests.EctdApplication;

namespace Zalvavia.WorkflowExtensions.Tests;

/// <summary>eCTD DeepLifeCycle: leaf life cycles across sequences.</summary>
public class EctdDeepLifeCycleTests : IDisposable
{
    // ActionIds of eCTD DeepLifeCycle
    private const string CheckLifeCycle = "cdfd4701-32d6-423a-ba5c-64492de17907";
    /// <summary>
    /// Each name serves as both the rule name and its pattern parameter, so Findings(report,
    /// pattern) reads back exactly that pattern's findings.
    /// </summary>
    private static readonly string[] Patterns = ["MultipleDelete", "OperationOnDeleted", "AppendOnAppend", "BranchingAppend", "BranchingReplace", "BranchingDelete"];

    private readonly EngineHarness _harness = TestConfiguration.CreateHarness();

    public void Dispose() => _harness.Dispose();

    /// <summary>
    /// A delete leaf gets an empty href, and any other leaf gets m2/{id}.pdf. The link defaults to
    /// sequence 0000, so Modify("b2", "append", "b1", "0001") yields href m2/b2.pdf and
    /// modified-file ../0001/index.xml#b1.
    /// </summary>
    private static Leaf Modify(string id, string operation, string target, string sequence = "0000")
        => new(id, operation == "delete" ? "" : $"m2/{id}.pdf", operation, ModifiedFile: $"../{sequence}/index.xml#{target}");

    /// <summary>
    /// 0000 files a-f; 0001 deletes a, appends to b, replaces c, d and f; 0002 deletes a again,
    /// appends to the append b1, appends to the replaced c, replaces the replaced d and deletes the
    /// replaced f; e is only replaced once, in 0002.
    /// </summary>
    [Fact]
    public void Job_reports_each_faulty_life_cycle_pattern()
    {
        var app = new EctdApplication(Path.Combine(_harness.WorkFolder, "app"));
        app.WriteSequence("0000", new[] { "a", "b", "c", "d", "e", "f" }.Select(id => new Leaf(id, $"m2/{id}.pdf")));
        app.WriteSequence("0001", [Modify("a1", "delete", "a"), Modify("b1", "append", "b"), Modify("c1", "replace", "c"), Modify("d1", "replace", "d"), Modify("f1", "replace", "f")]);
        app.WriteSequence("0002", [Modify("a2", "delete", "a"), Modify("b2", "append", "b1", "0001"), Modify("c2", "append", "c"), Modify("d2", "replace", "d"), Modify("e2", "replace", "e"), Modify("f2", "delete", "f")]);
        var profile = _harness.WriteFile("profiles/lifecycle.xml", Profile(string.Concat(Patterns.Select(pattern =>
            Rule(pattern, CheckLifeCycle, ("xml_file", "{{r_sequence_path}}/index.xml"), ("pattern", pattern), ("perform_deep_check", "true"))))));

        // Running on 0002 lets the deep check follow 0002's links back through 0001 to 0000.
        var run = _harness.RunJob(profile, app.SequenceFolder("0002"));

        Assert.True(run.Completed, run.Output);
        var report = run.XmlReport;
        Assert.Equal(["0000#a deleted at 0001#a1", "0000#a deleted at 0002#a2"], Findings(report, "MultipleDelete").Select(Finding));
        // Only a2 is flagged here, because a1 deleted a first; a1 itself acted on a live leaf.
        Assert.Equal(["0002#a2 targets a leaf already deleted at 0001#a1"], Findings(report, "OperationOnDeleted").Select(Finding));
        // Only b2 is flagged, because it appends to the append b1; c2 appends to a replaced leaf,
        // which is reported as a branch instead.
        Assert.Equal(["0002#b2"], Findings(report, "AppendOnAppend").Select(Finding));
        Assert.Equal(["0002#c2 (m2/c2.pdf)  causes a branch at 0000#c, already replaced in sequence 0001"], Findings(report, "BranchingAppend").Select(Finding));
        Assert.Equal(["0002#d2 (m2/d2.pdf)  causes a branch at 0000#d, already replaced in sequence 0001"], Findings(report, "BranchingReplace").Select(Finding));
        Assert.Equal(["0002#f2 causes a branch at 0000#f, already deleted in sequence 0001"], Findings(report, "BranchingDelete").Select(Finding));
    }

    /// <summary>
    /// Returns the text after the first " | ", so "x | 0002#b2" gives "0002#b2". Without a
    /// separator, IndexOf returns -1 and the first two characters are dropped.
    /// </summary>
    private static string Finding(string subjectAndFinding) => subjectAndFinding[(subjectAndFinding.IndexOf(" | ") + 3)..];
}
