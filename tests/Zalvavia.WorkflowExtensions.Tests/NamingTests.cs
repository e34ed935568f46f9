using Zalvavia.Workflow.Engine.Testing;
using Zalvavia.Workflow.Engine.Tests;
using Xunit;
using static Zalvavia.WorkflowExtensions.Tests.EctdApplication;

namespace Zalvavia.WorkflowExtensions.Tests;

/// <summary>034 eCTD Naming: folder and file names, extensions and reuse against a naming rules file embedded in the profile.</summary>
public class NamingTests : IDisposable
{
    private const string Naming = "7B2D8369-32CC-405C-878B-866478AE9058", Extensions = "CC85AE6F-A6D0-436C-8BA1-1CAF662297A1", Reuse = "790B1301-DE63-456C-835C-919DFB722B32";

    /// <summary>Module 2 files go into m2/... and are lower-case PDFs.</summary>
    private const string Rules = $"""
        <resx><naming><codebase key="{Ich}"><item element="/ectd:ectd/m2-common-technical-document-summaries" path="m2/*" file="^[a-z0-9-]+\.pdf$" /></codebase></naming></resx>
        """;

    private readonly EngineHarness _harness = TestConfiguration.CreateHarness();

    public void Dispose() => _harness.Dispose();

    /// <summary>0001: a.pdf is right (and used twice), Bad.pdf breaks the file rule, c.doc the file and
    /// extension rule, m9/d.pdf the folder rule; old.pdf is reused from 0000.</summary>
    [Fact]
    public void Job_reports_names_extensions_and_reused_files_against_the_rules()
    {
        var app = new EctdApplication(Path.Combine(_harness.WorkFolder, "app"));
        app.WriteSequence("0000", [new Leaf("old", "m2/old.pdf")]);
        app.WriteSequence("0001", [new Leaf("a", "m2/a.pdf"), new Leaf("a2", "m2/a.pdf"), new Leaf("bad", "m2/Bad.pdf"), new Leaf("doc", "m2/c.doc"),
            new Leaf("folder", "m9/d.pdf"), new Leaf("reused", "../0000/m2/old.pdf", WriteFile: false)]);
        var index = "{{r_sequence_path}}/index.xml";
        var profile = _harness.WriteFile("profiles/naming.xml", Profile(string.Concat(
            Rule("full", Naming, ("xml_file", index), ("backbone_key", Ich), ("check_type", "fullpath"), ("ignore_dtd", "true")),
            Rule("folders", Naming, ("xml_file", index), ("backbone_key", Ich), ("check_type", "folders"), ("ignore_dtd", "true")),
            Rule("ext", Extensions, ("xml_file", index), ("backbone_key", Ich), ("ignore_dtd", "true")),
            Rule("reuse", Reuse, ("xml_file", index), ("backbone_key", Ich), ("ignore_dtd", "true")),
            Rule("norules", Naming, ("xml_file", index), ("backbone_key", "no-such-rules"), ("ignore_dtd", "true")))).Replace("<definitions>", Rules + "<definitions>"));

        var report = _harness.RunJob(profile, app.SequenceFolder("0001")).XmlReport;

        string[] Lines(string rule, string error) => Findings(report, rule).Select(f => f.Replace("/0001/index.xml | m2-common-technical-document-summaries " + error, "")).Order().ToArray();
        Assert.Equal(["m2/Bad.pdf", "m2/c.doc", "m9/d.pdf"], Lines("full", "does not match the naming rules: "));
        Assert.Equal(["m9/d.pdf"], Lines("folders", "does not match the naming rules: "));
        Assert.Equal(["m2/Bad.pdf", "m2/c.doc"], Lines("ext", "has a file extension that is not allowed: "));
        Assert.Equal(["../0000/m2/old.pdf <=== [reused]", "m2/a.pdf <=== [a]", "m2/a.pdf <=== [a2]"], Findings(report, "reuse").Select(f => f[18..^39]));
        Assert.Contains("Could not load the naming file", Assert.Single(Findings(report, "norules")));
    }
}
