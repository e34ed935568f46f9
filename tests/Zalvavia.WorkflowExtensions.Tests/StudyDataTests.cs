/*
 * Describes a small DM dataset as XML, then runs jobs that build an XPT file from it, validate it,
 * search it by column value and convert it to CSV. Successful rules share values through job
 * variables, and a final rule writes those to a text file. The second test shortens a numeric
 * column, adds a character column, and appends stray bytes to the written file between two runs.
 * That shows a search still collecting matches from the damaged file, yet reporting failure.
 */
using Zalvavia.Workflow.Engine.Testing;
using Zalvavia.Workflow.Engine.Tests;
using Xunit;
using static Zalvavia.WorkflowExtensions.Tests.EctdApplication;

namespace Zalvavia.WorkflowExtensions.Tests;

/// <summary>eCTD StudyData: a SAS XPT v5 dataset created from XML, validated, searched and converted.</summary>
public class StudyDataTests : IDisposable
{
    /// <summary>
    /// Activity identifiers passed to Rule after each rule id.
    /// </summary>
    private const string CreateXpt = "A9394B76-E933-4F82-A662-81003A94380C", XptConvert = "5D62F405-5011-4C85-A522-9FE15BCBC82E",
        XptGetValue = "2422623B-6CE4-4745-983C-0747659C3D79", XptValidate = "43E0A5CF-5CCC-40F4-B7BA-D81B32035C37",
        WriteValueToFile = "31ED659C-293F-4A4B-9A26-2CD54804CDC3";

    /// <summary>
    /// A new harness per test, so work folders and output files are not shared.
    /// </summary>
    private readonly EngineHarness _harness = TestConfiguration.CreateHarness();

    /// <summary>
    /// Disposes the per-test harness.
    /// </summary>
    public void Dispose() => _harness.Dispose();

    /// <summary>
    /// One namestr entry. Position is the column's byte offset within an observation row, so the
    /// entries' positions and lengths must tile the row without gaps.
    /// </summary>
    private static string NameStr(string type, int length, int index, string name, int position) => $"""
        <NameStr><Type>{type}</Type><HashOfName>0</HashOfName><Length>{length}</Length><Index>{index}</Index><Name>{name}</Name><Label>{name} label</Label>
        <Format></Format><FormatFieldLength>0</FormatFieldLength><FormatNumberOfDecimals>0</FormatNumberOfDecimals><FormatJustification>Left</FormatJustification>
        <InputFormat></InputFormat><InputFormatLength>0</InputFormatLength><InputFormatDecimals>0</InputFormatDecimals><Position>{position}</Position></NameStr>
        """;

    /// <summary>The XML form of a DM dataset: USUBJID (char 8) and AGE (numeric), three subjects.</summary>
    private const string Metadata = "<SasVersion>9.4</SasVersion><OperatingSystem>X64_10PR</OperatingSystem><CreationDate>13-12-26 10:00:00</CreationDate><ModificationDate>13-12-26 10:00:00</ModificationDate>";

    /// <summary>
    /// USUBJID takes bytes 0–7 and AGE bytes 8–15, a 16-byte row. Two subjects are aged 42, so a
    /// search for that age returns two matches.
    /// </summary>
    private static readonly string Dataset = $"""
        <XptDocument><Metadata>{Metadata}</Metadata>
        <Member Name="DM"><Metadata><IsDataSetCreated>true</IsDataSetCreated><DataSetLabel>Demographics</DataSetLabel><DataSetType></DataSetType>{Metadata}</Metadata>
        <NameStrs>{NameStr("Char", 8, 1, "USUBJID", 0)}{NameStr("Numeric", 8, 2, "AGE", 8)}</NameStrs>
        <Observations>{string.Concat(new[] { ("S1", 34), ("S2", 42), ("S3", 42) }.Select(o => $"<Observation><USUBJID>{o.Item1}</USUBJID><AGE>{o.Item2}</AGE></Observation>"))}</Observations>
        </Member></XptDocument>
        """;

    /// <summary>
    /// Runs creation, validation, search and conversion in one job, including three rules meant to
    /// fail: a broken file, a search with no match and an output format the test expects to be
    /// rejected.
    /// </summary>
    [Fact]
    public void Job_creates_a_dataset_reads_a_value_back_and_converts_it_to_csv()
    {
        var app = new EctdApplication(Path.Combine(_harness.WorkFolder, "app"));
        // The dataset XML is written as a leaf file into sequence 0000, and its folder is then
        // used for every input and output path.
        app.WriteSequence("0000", [new Leaf("dm", "m5/datasets/dm.xml", Section: "m5-clinical-study-reports", Content: Dataset)]);
        var data = Path.Combine(app.SequenceFolder("0000"), "m5", "datasets");
        // Text that is not a valid library header, so validating it should fail.
        File.WriteAllText(Path.Combine(data, "broken.xpt"), "HEADER RECORD*******LIBRARY HEADER RECORD!!!!!!!000000000000000000000000000000");
        // The probe rule writes the saved variables here so the test can read them back.
        var values = Path.Combine(_harness.WorkFolder, "values.txt");
        var profile = _harness.WriteFile("profiles/xpt.xml", Profile(string.Concat(
            Rule("create", CreateXpt, ("xml_file", $"{data}/dm.xml"), ("output_file", $"{data}/dm.xpt"), ("report_error", "true")),
            Rule("valid", XptValidate, ("xpt_file", $"{data}/dm.xpt"), ("report_error", "true"), ("save_success_to", "p_valid")),
            Rule("broken", XptValidate, ("xpt_file", $"{data}/broken.xpt"), ("report_error", "true")),
            Rule("subjects", XptGetValue, ("xpt_file", $"{data}/dm.xpt"), ("search_member_name", "DM"), ("search_column_name", "AGE"), ("search_column_value", "42"),
                ("value_column", "USUBJID"), ("report_error", "true"), ("save_value_to", "p_subjects")),
            Rule("missing", XptGetValue, ("xpt_file", $"{data}/dm.xpt"), ("search_member_name", "DM"), ("search_column_name", "USUBJID"), ("search_column_value", "S9"),
                ("value_column", "AGE"), ("report_error", "true")),
            Rule("csv", XptConvert, ("xpt_file", $"{data}/dm.xpt"), ("output_format", "csv"), ("output_file", $"{data}/dm.csv"), ("csv_separator", ";"), ("report_error", "true")),
            Rule("format", XptConvert, ("xpt_file", $"{data}/dm.xpt"), ("output_format", "json"), ("report_error", "true")),
            Rule("probe", WriteValueToFile, ("value", "{{p_valid}}|{{p_subjects}}"), ("save_to_file", values)))));

        // The job runs in 0000's folder; every path in the profile is absolute.
        var run = _harness.RunJob(profile, app.SequenceFolder("0000"));

        Assert.True(run.Completed, run.Output);
        var report = run.XmlReport;
        // XPT transport files are written in 80-byte records, so a correct file's length is a
        // whole multiple of 80.
        Assert.Equal(0, new FileInfo(Path.Combine(data, "dm.xpt")).Length % 80);
        // p_valid is "True". p_subjects holds both matches joined by '|', which gives "S2|S3"
        // after the probe's own separator.
        Assert.Equal("True|S2|S3", File.ReadAllText(values));
        // The header row lists the columns in namestr order, with the ";" separator from
        // csv_separator.
        Assert.Equal(["USUBJID;AGE", "S1;34", "S2;42", "S3;42"], File.ReadAllLines(Path.Combine(data, "dm.csv")));
        // These rules are expected to succeed without any finding.
        foreach (var rule in new[] { "create", "valid", "subjects", "csv", "probe" })
            Assert.Empty(Findings(report, rule));
        // Each failing rule is expected to report exactly one finding.
        Assert.Contains("broken.xpt is not readable / Error reading the library header.", Assert.Single(Findings(report, "broken")));
        Assert.Contains("was not found in column", Assert.Single(Findings(report, "missing")));
        Assert.Contains("Invalid output format: ", Assert.Single(Findings(report, "format")));
    }

    /// <summary>AGE is stored in 4 bytes, as SAS allows for numerics (3-8): the rows follow the namestr positions and read back.
    /// The file then loses its whole-record length: a search finds rows before the damage, yet fails.</summary>
    [Fact]
    public void Short_numerics_read_back_and_a_damaged_file_fails_the_search()
    {
        // This test writes the dataset directly into a plain folder instead of an eCTD sequence.
        var data = Directory.CreateDirectory(Path.Combine(_harness.WorkFolder, "app", "0000")).FullName;
        // AGE becomes 4 bytes at offset 8 and SEX 1 byte at offset 12, since 8 + 4 = 12, making a
        // 13-byte row. The namestr replace works because NameStr yields the same text for the same
        // arguments.
        File.WriteAllText(Path.Combine(data, "dm.xml"), Dataset.Replace(NameStr("Numeric", 8, 2, "AGE", 8), NameStr("Numeric", 4, 2, "AGE", 8) + NameStr("Char", 1, 3, "SEX", 12))
            .Replace("</AGE>", "</AGE><SEX>F</SEX>"));
        // Receives the search results from the probe in the second job.
        var values = Path.Combine(_harness.WorkFolder, "values.txt");
        // The first job only creates and converts, so the CSV is written while the file is still
        // intact.
        var convert = _harness.WriteFile("profiles/convert.xml", Profile(string.Concat(
            Rule("create", CreateXpt, ("xml_file", $"{data}/dm.xml"), ("output_file", $"{data}/dm.xpt"), ("report_error", "true")),
            Rule("csv", XptConvert, ("xpt_file", $"{data}/dm.xpt"), ("output_format", "csv"), ("output_file", $"{data}/dm.csv"), ("csv_separator", ";"), ("report_error", "true")))));
        // The second job runs after the damage. It saves a success flag as well as the matches.
        var search = _harness.WriteFile("profiles/search.xml", Profile(string.Concat(
            Rule("subjects", XptGetValue, ("xpt_file", $"{data}/dm.xpt"), ("search_member_name", "DM"), ("search_column_name", "AGE"), ("search_column_value", "42"),
                ("value_column", "USUBJID"), ("report_error", "true"), ("save_success_to", "p_found"), ("save_value_to", "p_subjects")),
            Rule("probe", WriteValueToFile, ("value", "{{p_found}}|{{p_subjects}}"), ("save_to_file", values)))));

        // Must run before the append below; otherwise the conversion would read the damaged file.
        var converted = _harness.RunJob(convert, data);
        // Three extra bytes leave the length at 3 past a multiple of 80, so the file no longer
        // ends on a whole record.
        File.AppendAllText(Path.Combine(data, "dm.xpt"), "   ");
        var searched = _harness.RunJob(search, data);

        // Both jobs are expected to complete, even though the search fails.
        Assert.True(converted.Completed && searched.Completed, converted.Output + searched.Output);
        // The 4-byte AGE values read back unchanged, and SEX follows at its offset.
        Assert.Equal(["USUBJID;AGE;SEX", "S1;34;F", "S2;42;F", "S3;42;F"], File.ReadAllLines(Path.Combine(data, "dm.csv")));
        // p_found is "False", yet p_subjects still holds S2|S3, the rows read before the damaged
        // end.
        Assert.Equal("False|S2|S3", File.ReadAllText(values));
        Assert.Contains("dm.xpt is not readable", Assert.Single(Findings(searched.XmlReport, "subjects")));
    }
}
