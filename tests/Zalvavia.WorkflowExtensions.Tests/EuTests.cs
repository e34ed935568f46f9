/*
 * Writes two sequences with files in m2/23-qos and runs the QOS rule on each. The test checks that
 * the sequence holding qos.pdf gets one finding listing every other file beside it. A folder whose
 * only file is a .doc gets no finding.
 */
using Zalvavia.Workflow.Engine.Testing;
using Zalvavia.Workflow.Engine.Tests;
using Xunit;
using static Zalvavia.WorkflowExtensions.Tests.EctdApplication;

namespace Zalvavia.WorkflowExtensions.Tests;

/// <summary>eCTD EU: the files of m2/23-qos beside the QOS summary PDF.</summary>
public class EuTests : IDisposable
{
    private const string CheckM223Qos = "68DA3C26-9C33-4A54-89BC-24D7B98BAA9F";
    private readonly EngineHarness _harness = TestConfiguration.CreateHarness();

    public void Dispose() => _harness.Dispose();

    /// <summary>0001 has qos.pdf beside notes.doc and other.pdf; 0000's folder has no qos*.pdf, so it is not judged.</summary>
    [Fact]
    public void Job_reports_files_beside_the_qos_pdf_once_per_folder()
    {
        var app = new EctdApplication(Path.Combine(_harness.WorkFolder, "app"));
        app.WriteSequence("0000", [new Leaf("q0", "m2/23-qos/qos-note.doc")]);
        app.WriteSequence("0001", [new Leaf("q", "m2/23-qos/qos.pdf"), new Leaf("n", "m2/23-qos/notes.doc"), new Leaf("o", "m2/23-qos/other.pdf")]);
        var profile = _harness.WriteFile("profiles/eu.xml", Profile(Rule("qos", CheckM223Qos)));

        var qos = Findings(_harness.RunJob(profile, app.SequenceFolder("0001")).XmlReport, "qos");
        // A second job on the same harness checks 0000, whose folder has no qos*.pdf.
        var noPdf = Findings(_harness.RunJob(profile, app.SequenceFolder("0000")).XmlReport, "qos");

        var finding = Assert.Single(qos);
        Assert.StartsWith("Files that are not allowed | ", finding);
        // The names after " | " are split on "; " and sorted, so the order inside the finding does
        // not matter.
        Assert.Equal(["notes.doc", "other.pdf"], finding.Split(" | ")[1].Split("; ").Order());
        Assert.Empty(noPdf);
    }
}
