/*
 * Builds a two-sequence eCTD application and runs the Naming action in fullpath and folders modes,
 * then the Extensions and Reuse actions, all against the ICH naming rules. A backbone key with no
 * rules file checks the error path. The findings for each rule are trimmed and sorted, so they can
 * be compared with the exact list of offending paths.
 */
using Zalvavia.Workflow.Engine.Testing;
using Zalvavia.Workflow.Engine.Tests;
using Xunit;
using static Zalvavia.WorkflowExtensions.Tests.EctdApplication;

namespace Zalvavia.WorkflowExtensions.Tests;

/// <summary>eCTD Naming: folder and file names, extensions and reuse against the naming rules that
/// ship in config/Automator/Naming, named by the profile's backbone reference.</summary>
public class NamingTests : IDisposable
{
    /// <summary>
    /// The Naming id appears twice in the profile, once for each check_type.
    /// </summary>
    private const string Naming = "7B2D8369-32CC-405C-878B-866478AE9058", Extensions = "CC85AE6F-A6D0-436C-8BA1-1CAF662297A1", Reuse = "790B1301-DE63-456C-835C-919DFB722B32";
    /// <summary>
    /// Section ids for the leaves, each tied to the folder the naming rules expect.
    /// </summary>
    private const string Introduction = "m2-common-technical-document-summaries/m2-2-introduction", ClinicalOverview = "m2-common-technical-document-summaries/m2-5-clinical-overview";

    private readonly EngineHarness _harness = TestConfiguration.CreateHarness();

    public void Dispose() => _harness.Dispose();

    /// <summary>0001: introduction.pdf is right (and used twice), Bad.pdf breaks the file rule, c.doc the
    /// file and extension rule, d.pdf the folder rule; a study report in its indication and study
    /// folders is right; the clinical overview is reused from 0000.</summary>
    [Fact]
    public void Job_reports_names_extensions_and_reused_files_against_the_rules()
    {
        var app = new EctdApplication(Path.Combine(_harness.WorkFolder, "app"));
        // Sequence 0000 holds only the clinical overview that 0001 reuses by relative path.
        app.WriteSequence("0000", [new Leaf("old", "m2/25-clin-over/clinical-overview.pdf", Section: ClinicalOverview)]);
        // The two leaves share one file, a.pdf and a2.pdf, so Reuse reports that path once per
        // leaf.
        app.WriteSequence("0001", [new Leaf("a", "m2/22-intro/introduction.pdf", Section: Introduction), new Leaf("a2", "m2/22-intro/introduction.pdf", Section: Introduction),
            new Leaf("bad", "m2/22-intro/Bad.pdf", Section: Introduction), new Leaf("doc", "m2/22-intro/c.doc", Section: Introduction), new Leaf("folder", "m2/23-qos/d.pdf", Section: Introduction),
            new Leaf("study", "m5/53-clin-stud-rep/535-rep-effic-safety-stud/asthma/5351-stud-rep-contr/study-101/synopsis.pdf",
                Section: "m5-clinical-study-reports/m5-3-clinical-study-reports/m5-3-5-reports-of-efficacy-and-safety-studies/m5-3-5-1-study-reports-of-controlled-clinical-studies-pertinent-to-the-claimed-indication"),
            new Leaf("reused", "../0000/m2/25-clin-over/clinical-overview.pdf", Section: ClinicalOverview, WriteFile: false)]);
        // r_sequence_path is filled in by the engine when the job runs, so each rule reads the
        // sequence passed to RunJob.
        var index = "{{r_sequence_path}}/index.xml";
        var profile = _harness.WriteFile("profiles/naming.xml", Profile(string.Concat(
            Rule("full", Naming, ("xml_file", index), ("backbone_key", Ich), ("check_type", "fullpath"), ("ignore_dtd", "true")),
            Rule("folders", Naming, ("xml_file", index), ("backbone_key", Ich), ("check_type", "folders"), ("ignore_dtd", "true")),
            Rule("ext", Extensions, ("xml_file", index), ("backbone_key", Ich), ("ignore_dtd", "true")),
            Rule("reuse", Reuse, ("xml_file", index), ("backbone_key", Ich), ("ignore_dtd", "true")),
            Rule("norules", Naming, ("xml_file", index), ("backbone_key", "no-such-rules"), ("ignore_dtd", "true")))));

        var report = _harness.RunJob(profile, app.SequenceFolder("0001")).XmlReport;

        // Removes the common prefix up to the error phrase and sorts the rest. "/0001/index.xml |
        // m2-2-introduction does not match the naming rules: m2/23-qos/d.pdf" becomes
        // "m2/23-qos/d.pdf".
        string[] Lines(string rule, string error) => Findings(report, rule).Select(f => f.Replace("/0001/index.xml | m2-2-introduction " + error, "")).Order().ToArray();
        Assert.Equal(["m2/22-intro/Bad.pdf", "m2/22-intro/c.doc", "m2/23-qos/d.pdf"], Lines("full", "does not match the naming rules: "));
        // The folders mode flags only d.pdf, whose folder does not fit its section; file-name
        // faults such as Bad.pdf are not reported here.
        Assert.Equal(["m2/23-qos/d.pdf"], Lines("folders", "does not match the naming rules: "));
        Assert.Equal(["m2/22-intro/Bad.pdf", "m2/22-intro/c.doc"], Lines("ext", "has a file extension that is not allowed: "));
        // Drops each finding's first 18 characters and keeps the rest up to and including the
        // first ']', leaving "path <=== [leaf id]".
        Assert.Equal(["../0000/m2/25-clin-over/clinical-overview.pdf <=== [reused]", "m2/22-intro/introduction.pdf <=== [a]", "m2/22-intro/introduction.pdf <=== [a2]"],
            Findings(report, "reuse").Select(f => f[18..(f.IndexOf(']') + 1)]));
        // A backbone key that names no rules file gives one finding and no per-file findings.
        Assert.Contains("Could not load the naming file", Assert.Single(Findings(report, "norules")));
    }
}
