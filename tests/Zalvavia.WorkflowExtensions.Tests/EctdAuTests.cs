/*
 * Runs jobs that use three eCTD AU actions on applications built with EctdApplication. Each test
 * writes sequences with leaves and an AU regional envelope, assembles a profile of rules by action
 * id, and runs the job on one sequence folder. It then reads the report findings or the XML files
 * the actions save. The first test covers the envelope code check, the listing of withdrawal
 * operations and the regulatory activity history. The second covers a replaced leaf whose target
 * sequence is missing.
 */
using System.Xml.Linq;
using Zalvavia.Workflow.Engine.Testing;
using Zalvavia.Workflow.Engine.Tests;
using Xunit;
using static Zalvavia.WorkflowExtensions.Tests.EctdApplication;

namespace Zalvavia.WorkflowExtensions.Tests;

/// <summary>eCTD AU: envelope codes, withdrawal constraints and regulatory activity operations.</summary>
public class EctdAuTests : IDisposable
{
    // ActionIds of eCTD AU
    private const string CheckEnvelopeCodes = "4d47fb9a-849e-4d4d-970f-82380c8b6fb7";
    private const string CheckWithdrawalConstraints = "6c7d01ac-edd4-48ab-b659-58c0aedd82c8";
    private const string GetRegulatoryActivityOperations = "072bb7fe-2181-45f2-bf47-b37d06637ab7";
    /// <summary>
    /// Used only to write a variable's value to a file so the test can read it.
    /// </summary>
    private const string WriteValueToFile = "31ED659C-293F-4A4B-9A26-2CD54804CDC3"; // of General

    /// <summary>Code list: submission type st-1 needs an "arn" and an "esub" value of format "arn".</summary>
    private const string Codes = """<codes><formats><format name="arn">^\d{6}$</format></formats><version number="1" /><item code="st-1">{arn:arn} {esub:arn}</item></codes>""";

    private readonly EngineHarness _harness = TestConfiguration.CreateHarness();

    public void Dispose() => _harness.Dispose();

    /// <summary>
    /// Builds the envelope for one sequence. Its submission type st-1 with code version 1 matches
    /// the single item and the version in Codes.
    /// </summary>
    private static string Regional(string sequence, string related, string arn) => $"""
        <au:au-backbone xmlns:au="http://www.tga.gov.au/ectd" dtd-version="3.1"><au-envelope>
          <sequence-number>{sequence}</sequence-number><related-sequence-number>{related}</related-sequence-number>
          <submission-type code="st-1" code-version="1"><data use="arn">{arn}</data></submission-type>
        </au-envelope></au:au-backbone>
        """;

    /// <summary>
    /// 0002 starts a new regulatory activity (related to itself), so the one 0000 started holds 0000
    /// and 0001; 0002's envelope has an ARN of the wrong format and lacks the "esub" value.
    /// </summary>
    [Fact]
    public void Job_checks_envelope_codes_and_collects_operation_histories()
    {
        var app = new EctdApplication(Path.Combine(_harness.WorkFolder, "app"));
        app.WriteSequence("0000", [new Leaf("a", "m2/a.pdf")], Regional("0000", "0000", "123456"), "au");
        // a1 replaces leaf a of 0000, so 0001 continues the activity that 0000 started.
        app.WriteSequence("0001", [new Leaf("a1", "m2/a.pdf", "replace", ModifiedFile: "../0000/index.xml#a")], Regional("0001", "0000", "123456"), "au");
        app.WriteSequence("0002", [new Leaf("b", "m2/b.pdf")], Regional("0002", "0002", "12-456"), "au");
        var codes = _harness.WriteFile("codes.xml", Codes);
        // The files the withdrawal and activity actions save their results to.
        string withdrawals = Path.Combine(_harness.WorkFolder, "withdrawals.xml"), activity = Path.Combine(_harness.WorkFolder, "activity.xml");
        var profile = _harness.WriteFile("profiles/au.xml", Profile(string.Concat(
            Rule("envelope", CheckEnvelopeCodes, ("xml_file", "{{r_sequence_path}}/m1/au/au-regional.xml"), ("code_file", codes), ("element", "//jw:au-envelope/jw:submission-type")),
            Rule("withdrawal", CheckWithdrawalConstraints, ("xml_file", "{{r_sequence_path}}/index.xml"), ("xpath", "//xxx:leaf/@operation"), ("save_result_to_file", withdrawals)),
            Rule("activity", GetRegulatoryActivityOperations, ("xml_file", "{{r_sequence_path}}/index.xml"), ("xpath", "//xxx:leaf"), ("current_sequence", "0002"),
                ("related_sequence", "0000"), ("save_result_to_file", activity), ("save_result_to_variable", "p_activity")),
            Rule("probe", WriteValueToFile, ("value", "{{p_activity_}}"), ("save_to_file", activity + ".variable")))));

        // The job runs on 0002, and the activity action is told that 0002 is current and 0000 is
        // related.
        var run = _harness.RunJob(profile, app.SequenceFolder("0002"));

        Assert.True(run.Completed, run.Output);
        var report = run.XmlReport;
        // Each finding names the envelope element and one problem with its values.
        Assert.Equal(["Error in the envelope element submission-type | Invalid value format 12-456 for arn",
            "Error in the envelope element submission-type | No value given for esub"], Findings(report, "envelope"));
        // Each seq element lists the leaf operations of one sequence. Dropping the regional file's
        // own entry leaves sequence:ID=operation for every leaf.
        Assert.Equal(["0000:a=new", "0001:a1=replace", "0002:b=new"], XDocument.Load(withdrawals).Root!.Elements("seq")
            .SelectMany(seq => seq.Elements("value").Where(value => (string?)value.Attribute("href") != "m1/au/au-regional.xml").Select(value => $"{seq.Attribute("no")!.Value}:{value.Attribute("ID")!.Value}={value.Value}")));
        var sequences = XDocument.Load(activity).Root!.Elements("sequence").ToList();
        Assert.Equal(["0000", "0001"], sequences.Select(sequence => (string?)sequence.Attribute("number")));
        // checksum_org of a1 is the MD5 of the file it replaces, whose content the helper writes
        // as "content of 0000/m2/a.pdf".
        Assert.Equal(Md5("content of 0000/m2/a.pdf"u8.ToArray()), (string?)sequences[1].Elements("leaf").Single(leaf => (string?)leaf.Attribute("id") == "a1").Attribute("checksum_org"));
        // The probe wrote the value of {{p_activity_}}, which must equal the saved activity XML.
        // Both are parsed first so that formatting differences do not count.
        Assert.Equal(XDocument.Load(activity).ToString(), XDocument.Parse(File.ReadAllText(activity + ".variable")).ToString());
    }

    /// <summary>0001 replaces a leaf of a sequence that is not there (0005): the leaf is still listed, without checksum_org.</summary>
    [Fact]
    public void Operations_keep_a_leaf_whose_modified_file_cannot_be_loaded()
    {
        var app = new EctdApplication(Path.Combine(_harness.WorkFolder, "app"));
        app.WriteSequence("0000", [new Leaf("a", "m2/a.pdf")], Regional("0000", "0000", "123456"), "au");
        // b1 points into sequence 0005, which is never written.
        app.WriteSequence("0001", [new Leaf("a1", "m2/a.pdf", "replace", ModifiedFile: "../0000/index.xml#a"), new Leaf("b1", "m2/b.pdf", "replace", ModifiedFile: "../0005/index.xml#b")],
            Regional("0001", "0000", "123456"), "au");
        var activity = Path.Combine(_harness.WorkFolder, "activity.xml");
        var profile = _harness.WriteFile("profiles/au.xml", Profile(
            Rule("activity", GetRegulatoryActivityOperations, ("xml_file", "{{r_sequence_path}}/index.xml"), ("xpath", "//xxx:leaf"), ("current_sequence", "0001"),
                ("related_sequence", "0000"), ("save_result_to_file", activity))));

        var run = _harness.RunJob(profile, app.SequenceFolder("0001"));

        Assert.True(run.Completed, run.Output);
        var leaves = XDocument.Load(activity).Root!.Elements("sequence").Single(sequence => (string?)sequence.Attribute("number") == "0001").Elements("leaf").ToList();
        // The first leaf, m1-au-0001, is the regional file's own entry; b1 stays listed after a1.
        Assert.Equal(["m1-au-0001", "a1", "b1"], leaves.Select(leaf => (string?)leaf.Attribute("id")));
        Assert.Null(leaves[2].Attribute("checksum_org"));
    }
}
