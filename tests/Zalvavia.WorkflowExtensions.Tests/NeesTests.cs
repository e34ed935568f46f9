using Zalvavia.Workflow.Engine.Testing;
using Zalvavia.Workflow.Engine.Tests;
using Xunit;
using static Zalvavia.WorkflowExtensions.Tests.EctdApplication;

namespace Zalvavia.WorkflowExtensions.Tests;

/// <summary>NeeS: module TOC existence (criterion 1.4) and TOC locations (VNeeS 008/009) in a NeeS sequence.</summary>
public class NeesTests : IDisposable
{
    private const string CheckNeeSCriterion14 = "5B4E9859-7220-483B-A2F5-D849E7C4EF01", CheckVNeeS008009 = "199F0B24-407C-4B77-BE93-98BCE54707AB";

    private readonly EngineHarness _harness = TestConfiguration.CreateHarness();

    public void Dispose() => _harness.Dispose();

    /// <summary>0001 has TOCs for m1 and m2 but none for m3; m4/m5 are absent. m2's TOC also lies in
    /// m3's folder and a p2 TOC outside p2. 0000 has no TOC at all.</summary>
    [Fact]
    public void Job_reports_missing_module_tocs_and_misplaced_tocs()
    {
        foreach (var file in new[] { "0000/m1/cover.pdf", "0001/m1/m1-toc.pdf", "0001/m2/m2-toc.pdf", "0001/m3/32-body/a.pdf", "0001/m3/m2-toc.pdf", "0001/m2/p1/p2-toc.pdf" })
            _harness.WriteFile($"app/{file}", "%PDF-1.4");
        var profile = _harness.WriteFile("profiles/nees.xml", Profile(string.Concat(Rule("toc", CheckNeeSCriterion14), Rule("where", CheckVNeeS008009)))
            .Replace("format=\"eCTD\"", "format=\"NeeS\""));

        var report = _harness.RunJob(profile, Path.Combine(_harness.WorkFolder, "app", "0001")).XmlReport;
        var noToc = _harness.RunJob(profile, Path.Combine(_harness.WorkFolder, "app", "0000")).XmlReport;

        Assert.Equal(["Missing tables of contents | Missing module 3 table of contents"], Findings(report, "toc"));
        Assert.Equal(new[] { "m2/p1/p2-toc.pdf", "m3/m2-toc.pdf" }, Findings(report, "where").Select(f => f.Split(": ")[^1].Replace(Path.Combine(_harness.WorkFolder, "app", "0001") + "/", "")).Order());
        Assert.Empty(Findings(noToc, "toc"));
    }
}
