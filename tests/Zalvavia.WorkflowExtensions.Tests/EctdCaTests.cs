using System.Xml.Linq;
using Zalvavia.Workflow.Engine.Testing;
using Zalvavia.Workflow.Engine.Tests;
using Xunit;
using static Zalvavia.WorkflowExtensions.Tests.EctdApplication;

namespace Zalvavia.WorkflowExtensions.Tests;

/// <summary>eCTD CA: history of node extensions and study tagging files in study sections.</summary>
public class EctdCaTests : IDisposable
{
    // ActionIds of eCTD CA
    private const string CheckHistoryOfNodeExtensionAndSTF = "a055e318-97cd-4218-b02d-a3ca08437cd1";
    private const string Ba = "m5-clinical-study-reports/m5-3-clinical-study-reports/m5-3-1-reports-of-biopharmaceutic-studies/m5-3-1-1-bioavailability-study-reports";

    private readonly EngineHarness _harness = TestConfiguration.CreateHarness();

    public void Dispose() => _harness.Dispose();

    /// <summary>
    /// 0000 tags its study with an STF, 0001 files a study in a node extension (the mix the CA
    /// rules look for), 0002 comes after the sequence checked and is left out.
    /// </summary>
    [Fact]
    public void Job_writes_study_sections_with_stf_and_node_extension_use_per_sequence()
    {
        var app = new EctdApplication(Path.Combine(_harness.WorkFolder, "app"));
        app.WriteSequence("0000", [new Leaf("stf", "m5/study-1/stf-study-1.xml", Section: Ba), new Leaf("m2", "m2/a.pdf")]);
        app.WriteSequence("0001", [new Leaf("report", "m5/study-2/report.pdf", Section: Ba + "/node-extension:Study 2")]);
        app.WriteSequence("0002", [new Leaf("stf3", "m5/study-3/stf-study-3.xml", Section: Ba + "/node-extension:Study 3")]);
        var profile = _harness.WriteFile("profiles/ca.xml", Profile(
            Rule("history", CheckHistoryOfNodeExtensionAndSTF, ("save_application_scope_to", "p_scope"), ("save_result_to_file", ""), ("parse_dtd", "false"))));

        var run = _harness.RunJob(profile, app.SequenceFolder("0001"));

        Assert.True(run.Completed, run.Output);
        var sections = XDocument.Load(Path.Combine(run.ReportFolder, "StudySections.xml")).Root!;
        Assert.Equal(["stf=true node-extensions=false"], sections.Elements("application").Select(Flags));
        Assert.Equal(["0000: stf=true node-extensions=false", "0001: stf=false node-extensions=true"],
            sections.Elements("sequence").Select(sequence => $"{sequence.Attribute("seq")!.Value}: {Flags(sequence)}"));
    }

    private static string Flags(XElement element) => $"stf={element.Attribute("stf")!.Value} node-extensions={element.Attribute("node-extensions")!.Value}";
}
