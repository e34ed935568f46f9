/*
 * Builds sequences 0000 and 0001 of an eCTD application and runs the ReferencedFiles actions over
 * 0001. First it identifies the backbones, then it checks where the index's references point and
 * lists files that no leaf references. That list is built both from the identified backbones and
 * from an explicit leaf XPath. A path that does not exist tests the error path.
 */
using Zalvavia.Workflow.Engine.Testing;
using Zalvavia.Workflow.Engine.Tests;
using Xunit;
using static Zalvavia.WorkflowExtensions.Tests.EctdApplication;

namespace Zalvavia.WorkflowExtensions.Tests;

/// <summary>eCTD ReferencedFiles: where the index's references point, and the files nothing references,
/// over the backbones XMLAnalysis identified (r_backbones_found) with config's ICH definition (its content XPath).</summary>
public class ReferencedFilesTests : IDisposable
{
    /// <summary>
    /// IdentifySubmissionVersion has to run before FindUnreferencedFilesUsingIdentifiedBackbones,
    /// because it sets r_backbones_found, which the latter reads.
    /// </summary>
    private const string CheckReferencedFile = "B55C4D69-98E2-4B36-96FE-756998613C3D", FindUnreferencedFiles = "FE8B38BC-927A-46A9-AE99-FCFDB008D546",
        FindUnreferencedFilesUsingIdentifiedBackbones = "66BB8224-0895-4EDC-AAE6-F5A52B199DC5", IdentifySubmissionVersion = "69663057-8894-4C77-B419-81F7F14D7DBE";

    private readonly EngineHarness _harness = TestConfiguration.CreateHarness();

    public void Dispose() => _harness.Dispose();

    /// <summary>0001 references its own a.pdf, 0000's old.pdf (other sequence), a file outside the
    /// application, a rooted path, and replaces and deletes the same 0000 leaf; stray.pdf is unreferenced.</summary>
    [Fact]
    public void Job_reports_references_outside_sequence_or_application_and_unreferenced_files()
    {
        var app = new EctdApplication(Path.Combine(_harness.WorkFolder, "app"));
        app.WriteSequence("0000", [new Leaf("old", "m2/old.pdf")]);
        // "out" writes its file outside the application folder. "prev" and "root" write nothing.
        // "rep" and "del" both modify the same 0000 leaf, ../0000/index.xml#old.
        app.WriteSequence("0001", [new Leaf("a", "m2/a.pdf"), new Leaf("prev", "../0000/m2/old.pdf", WriteFile: false), new Leaf("out", "../../other/z.pdf"),
            new Leaf("root", "/abs/r.pdf", WriteFile: false), new Leaf("rep", "m2/a.pdf", "replace", ModifiedFile: "../0000/index.xml#old"),
            new Leaf("del", "", "delete", ModifiedFile: "../0000/index.xml#old")]);
        // stray.pdf exists on disk, but no leaf points at it.
        File.WriteAllText(Path.Combine(app.SequenceFolder("0001"), "m2", "stray.pdf"), "stray");
        // A regex of paths to skip: index.xml, index-md5.txt and anything under a util folder, so
        // only content files can be reported.
        const string ignore = @"index(-md5\.txt|\.xml)$|/util/";
        var profile = _harness.WriteFile("profiles/refs.xml", Profile(string.Concat(
            Rule("identify", IdentifySubmissionVersion, ("backbones", Ich), ("check_transition_for", ""), ("parse_dtd", "false")),
            Rule("refs", CheckReferencedFile, ("backbone_key", Ich), ("check_mode", "xapp,iapp,rooted,multiple_operations_on_same_target"), ("parse_dtd", "false")),
            Rule("unref", FindUnreferencedFilesUsingIdentifiedBackbones, ("path", "{{r_sequence_path}}"), ("backbones", Ich), ("filter_ignore", ignore), ("parse_dtd", "false")),
            Rule("unref2", FindUnreferencedFiles, ("path", "{{r_sequence_path}}"), ("leaves", "{{r_sequence_path}}/index.xml|//leaf/@xlink:href"), ("filter_ignore", ignore), ("parse_dtd", "false")),
            Rule("nopath", FindUnreferencedFiles, ("path", "{{r_sequence_path}}/none")))));

        var report = _harness.RunJob(profile, app.SequenceFolder("0001")).XmlReport;

        var index = app.IndexFile("0001");
        // Sorted before comparison. /abs/r.pdf gives two findings, one as an absolute path and one
        // as outside the application. The shared replace and delete target gives one finding per
        // operation.
        Assert.Equal([$"Multiple operations on the referenced file | {index}: del - ../0000/index.xml#old (delete)", $"Multiple operations on the referenced file | {index}: rep - ../0000/index.xml#old (replace)",
            "The reference is an absolute path | /abs/r.pdf", "The referenced file is not in this application | ../../other/z.pdf",
            "The referenced file is not in this application | /abs/r.pdf", "The referenced file is not in this sequence | ../0000/m2/old.pdf"],
            Findings(report, "refs").Order());
        // The identified-backbones variant reports the path relative to the application folder,
        // starting at /0001.
        Assert.Equal(["Files not referenced | /0001/m2/stray.pdf"], Findings(report, "unref"));
        // The leaf-XPath variant reports the full file path.
        Assert.Equal([$"Files not referenced | {app.SequenceFolder("0001")}/m2/stray.pdf"], Findings(report, "unref2"));
        // A folder that does not exist gives one finding, "Cannot find the folder".
        Assert.Contains("Cannot find the folder", Assert.Single(Findings(report, "nopath")));
    }
}
