/*
 * Runs the PDF checking and editing actions through a workflow engine harness, on small PDFs that
 * the tests write byte by byte. WritePdf builds a file with a classic xref table. WriteSample,
 * WriteEncrypted, WriteSigned and Linearize shape the file for each feature. Rule turns an action
 * id and its parameters into rule XML, and Run puts every rule into one profile and runs the job
 * over the "app" folder. Results are read from the XML report through Findings, or from variables
 * that Dump rules write to files and Variable reads back. The assertions rely on the rules running
 * in the order they are listed, so a Dump must follow the rule that sets its variable.
 */
using System.Text;
using System.Text.RegularExpressions;
using System.Xml.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Security;
using Zalvavia.Workflow.Engine.Testing;
using Zalvavia.Workflow.Engine.Tests;
using Xunit;

namespace Zalvavia.WorkflowExtensions.Tests;

/// <summary>PDF: its jobs through the engine over the pdfiumex stand-in, on PDFs written here.</summary>
public class PdfTests : IDisposable
{
    // ActionIds of PDF
    private const string FindBookmarks = "D0614068-DF20-48C8-9AC4-3C4B4C91F053";
    private const string CheckBookmarkExistence = "4A6A7E4E-9F98-4AA0-BF34-F8DC3090B248";
    private const string FindHyperlinks = "5329383A-C78F-4F70-9B64-CB52733F40E5";
    private const string CheckFastWebView = "1DF9EEB8-A85B-4BCF-A70D-5E901557265A";
    private const string GetPageDimensions = "DC60B379-0F9F-415A-AD34-5D263355C53A";
    private const string CheckPageDimensions = "49C5B49C-450B-4309-AF9E-310CBC004348";
    private const string FindNonStandardFonts = "41F59A8C-A8BB-40EA-A9CE-E483AF27AB93";
    private const string FindBlankPages = "856F7C1A-48C6-4955-811C-471B7A96ED25";
    private const string GetPDFInfoItem = "A7391039-E8BC-4CEC-9570-7C1ABA8EB294";
    private const string SetPDFInfoItem = "1EFF9A90-FAED-40A5-9DBD-810EE56086C8";
    private const string RemoveInfoItem = "260FC28F-9E17-4253-945D-0F1E5694F245";
    private const string GetLayoutAndMagnification = "E383C202-992F-42BD-AF88-765C46AA21A0";
    private const string SetLayoutAndMagnification = "B911A903-006D-4097-B1AD-74EED730C00C";
    private const string FindAnnotations = "95954588-52EA-4C46-AD0F-861E11D35A84";
    private const string RemoveAnnotations = "DC0822D4-A432-4FBB-B2C1-FC5752FB60F1";
    private const string RemoveAttachments = "0E42B9DB-9C0B-44E3-B8C5-BBA152B782CA";
    private const string CheckInitialView = "C7E8A9D2-2288-4B07-8510-2FC6EE8BCE36";
    private const string CheckProtection = "CC93AAD7-8AC1-4C7B-837E-AEE7C6AFC68B";
    private const string FindTextOnPages = "5921B789-BA36-432D-9A78-EC071143F5A0";
    private const string FindSignatures = "B878C146-AC74-4D7F-812F-1057F8556753";
    private const string FindCorrupted = "81234F63-9368-4A4D-A7D9-F964C46D33B1";
    private const string FindAllJavaScript = "1E6B7499-5DF8-4E30-BA32-EDDC336A5729";
    private const string FindPortfolio = "1370768F-95B0-4834-84C8-774B1578B78B";
    private const string GetAllFormFields = "2D420EB4-7BB1-46AD-A571-275955BCEE53";
    private const string CheckVNeeS010 = "F75A6FB2-BAAE-4F88-87E8-E06CE35E825A";
    private const string CheckVNeeS011 = "81CFF407-799C-4842-8134-39BD5D92BC76";
    private const string CheckVNeeS011Ctd = "A4E24B06-7AE0-4D87-94F6-89F11A7B5C3F";
    private const string CheckVNeeS011CtdYapp = "131A78DC-9044-4DE7-99F3-3453001ED189";
    private const string FindAnnotations2 = "E565EF30-51F3-494E-A280-F43475063447";
    private const string FindIncorrectFontColors = "695E6A90-DFC7-4D9D-9B93-FAF7046EFBE1";
    private const string FindDocumentLevelJavaScript = "56B03C18-7CFF-4274-98B7-36B34D591F94";

    /// <summary>
    /// Writes a resolved value to a file. Dump builds its rules on this action so that Variable can
    /// read values back after the job.
    /// </summary>
    private const string WriteValueToFile = "31ED659C-293F-4A4B-9A26-2CD54804CDC3"; // of General

    /// <summary>
    /// xUnit makes a new instance of the class for every test, so each test gets its own harness,
    /// and Dispose releases it afterwards.
    /// </summary>
    private readonly EngineHarness _harness = TestConfiguration.CreateHarness();

    public void Dispose() => _harness.Dispose();

    /// <summary>Writes a PDF of the given object bodies (object n is objects[n-1]) with a classic xref table.</summary>
    private string WritePdf(string name, string trailer, params string[] objects)
    {
        // Each character stands for one byte, because the text is saved as Latin1. The
        // StringBuilder length is therefore the byte offset that the xref table needs.
        var pdf = new StringBuilder("%PDF-1.7\n");
        // Offsets are kept in object order, so offsets[n-1] is the offset of object n.
        var offsets = new List<int>();
        foreach (var body in objects)
        {
            // The offset is taken before the body is appended, so it points at the "n 0 obj" line.
            // After Add, offsets.Count is the 1-based object number. The first object starts at 9,
            // the length of the header.
            offsets.Add(pdf.Length);
            pdf.Append($"{offsets.Count} 0 obj\n{body}\nendobj\n");
        }
        // Position of the "xref" keyword. The trailer's startxref repeats it so a reader can find
        // the table.
        var xref = pdf.Length;
        // The subsection starts at object 0, the free head entry with generation 65535, so the
        // entry count is objects.Length + 1. For OnePage that is "0 4".
        pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
        // Each entry is a 10-digit offset, a 5-digit generation and " n ", padded to the fixed 20
        // bytes per line that xref readers expect. Linearize's regex depends on this " 00000 n"
        // form.
        offsets.ForEach(offset => pdf.Append($"{offset:D10} 00000 n \n"));
        // /Root 1 0 R makes objects[0] the catalog, so every caller has to pass its catalog first.
        // The extra trailer text (for example "/Info 14 0 R") goes inside the same dictionary.
        pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R {trailer} >>\nstartxref\n{xref}\n%%EOF\n");
        // A name such as "vnees/add-info/extra.pdf" becomes a nested path under the app folder,
        // and that folder is created first.
        var path = Path.Combine(_harness.WorkFolder, "app", name);
        Directory.CreateDirectory(Path.GetDirectoryName(path)!);
        File.WriteAllBytes(path, Encoding.Latin1.GetBytes(pdf.ToString()));
        return path;
    }

    /// <summary>Puts a linearization dictionary (fast web view) in front of a written PDF and moves its offsets.</summary>
    private static void Linearize(string path)
    {
        // Every number is formatted with D10, so the dictionary has the same length whatever
        // values fill it. This lets its length be measured before the real values are known.
        const string Dictionary = "99 0 obj\n<< /Linearized 1 /L {0:D10} /H [{1:D10} 0000000020] /O 3 /E {2:D10} /N 1 /T {2:D10} >>\nendobj\n";
        // Length of the dictionary that is about to be inserted. Each byte offset after the
        // insertion point moves by this amount.
        var shift = string.Format(Dictionary, 0, 0, 0).Length;
        // Moves every in-use xref entry by shift. The lookahead matches only " 00000 n", so the
        // free entry "0000000000 65535 f" stays as it is.
        var text = Regex.Replace(File.ReadAllText(path, Encoding.Latin1), @"\d{10}(?= 00000 n)", m => (long.Parse(m.Value) + shift).ToString("D10"));
        // Moves the startxref value by the same amount, so it still points at the xref keyword
        // after the insertion.
        text = Regex.Replace(text, @"(?<=startxref\n)\d+", m => (long.Parse(m.Value) + shift).ToString());
        // Inserts at index 9, right after "%PDF-1.7\n", so the linearization dictionary is the
        // first object in the file. /L is the final file length (old length plus shift). The /H
        // start is the byte just after the dictionary. /E and /T are the moved position of the
        // xref keyword: IndexOf("\nxref") + 1 is its old offset, and shift is added to it. Object
        // 99 gets no xref entry.
        File.WriteAllText(path, text.Insert(9, string.Format(Dictionary, text.Length + shift, 9 + shift, text.IndexOf("\nxref") + 1 + shift)), Encoding.Latin1);
    }

    /// <summary>
    /// Catalog, page tree and one 612x792-point page, as objects 1 to 3. Callers slice it:
    /// OnePage[..2] keeps the catalog and the page tree so they can give their own object 3, and
    /// OnePage[1..] keeps the page tree and the page behind a catalog of their own.
    /// </summary>
    private static readonly string[] OnePage = ["<< /Type /Catalog /Pages 2 0 R >>", "<< /Type /Pages /Kids [3 0 R] /Count 1 >>", "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] >>"];

    /// <summary>
    /// /Length counts characters, which equals bytes only because files are saved as Latin1. Extra
    /// entries come before /Length, so Stream("hello", "/Type /EmbeddedFile") gives "&lt;&lt; /Type
    /// /EmbeddedFile /Length 5 &gt;&gt;".
    /// </summary>
    private static string Stream(string content, string dict = "") => $"<< {dict} /Length {content.Length} >>\nstream\n{content}\nendstream";

    /// <summary>
    /// Three pages: a Letter page with text in Helvetica and a non-embedded, non-standard font and
    /// links to page 2, to a web site, to a missing file and to a missing place in other.pdf; a blank
    /// A4 page; a small square page with a note.
    /// Bookmarks to page 1, to a web site and to a missing file; Info items (the title in UTF-16); one
    /// attached file.
    /// </summary>
    private string WriteSample(string name = "sample.pdf", string catalog = "/PageMode /UseOutlines") => WritePdf(name, "/Info 14 0 R",
        $"<< /Type /Catalog /Pages 2 0 R /Outlines 6 0 R {catalog} /Names << /EmbeddedFiles << /Names [(notes.txt) 15 0 R] >> >> >>",
        "<< /Type /Pages /Kids [3 0 R 4 0 R 5 0 R] /Count 3 >>",
        "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Contents 10 0 R /Annots [11 0 R 12 0 R 13 0 R 20 0 R] /Resources << /Font << /F1 17 0 R /F2 18 0 R >> >> >>",
        "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 595 842] >>",
        "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 300 300] /Contents 19 0 R /Annots [21 0 R] /Resources << /Font << /F1 17 0 R >> >> >>",
        "<< /Type /Outlines /First 7 0 R /Last 9 0 R /Count 3 >>",
        "<< /Title (Introduction) /Parent 6 0 R /Next 8 0 R /Dest [3 0 R /XYZ 0 792 0] >>",
        "<< /Title (Web site) /Parent 6 0 R /Prev 7 0 R /Next 9 0 R /A << /S /URI /URI (https://example.org/) >> >>",
        "<< /Title (Annex) /Parent 6 0 R /Prev 8 0 R /A << /S /GoToR /F (missing.pdf) /D [0 /Fit] >> >>",
        Stream("BT /F1 24 Tf 72 700 Td (Hello Zalvavia) Tj /F2 12 Tf 0 -40 Td (Second font) Tj ET"),
        "<< /Type /Annot /Subtype /Link /Rect [72 600 200 620] /Border [0 0 0] /Dest [4 0 R /Fit] >>",
        "<< /Type /Annot /Subtype /Link /Rect [72 560 200 580] /Border [0 0 0] /A << /S /URI /URI (https://example.org/page) >> >>",
        "<< /Type /Annot /Subtype /Link /Rect [72 520 200 540] /Border [0 0 0] /A << /S /GoToR /F (missing.pdf) /D [0 /Fit] >> >>",
        "<< /Title <FEFF00530061006D0070006C006500200064006F0073007300690065007200> /Author (Tester) /Producer (PdfTests) >>",
        "<< /Type /Filespec /F (notes.txt) /UF (notes.txt) /EF << /F 16 0 R >> >>",
        Stream("hello", "/Type /EmbeddedFile"),
        "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>",
        "<< /Type /Font /Subtype /TrueType /BaseFont /ComicNeue /FirstChar 32 /LastChar 126 /Widths [] >>",
        Stream("BT /F1 10 Tf 20 150 Td (Appendix text) Tj ET"),
        "<< /Type /Annot /Subtype /Link /Rect [72 480 200 500] /Border [0 0 0] /A << /S /GoToR /F (other.pdf) /D (nowhere) >> >>",
        "<< /Type /Annot /Subtype /Text /Rect [20 250 40 270] /Contents (Please check) >>");

    /// <summary>
    /// The id fills guid, id and name, so Findings and the report lookups find a check by the same
    /// short id that the test gives. SecurityElement.Escape keeps values containing &lt;, &gt; or
    /// &amp; from breaking the XML. severity 3 matches the only severity that Run's profile
    /// declares.
    /// </summary>
    private static string Rule(string id, string actionId, params (string Name, string Value)[] parameters) => $"""
        <rule guid="{id}" id="{id}" name="{id}" enabled="true" visible="true" progress_anchor="0" severity="3">
          <implementation internal_id="i{id}">
            <meta name="id">{actionId}</meta>
            {string.Concat(parameters.Select(p => $"<param name=\"{p.Name}\">{System.Security.SecurityElement.Escape(p.Value)}</param>"))}
          </implementation>
        </rule>
        """;

    /// <summary>
    /// Every call writes the profile again to the same file, so one Run per test carries all of
    /// that test's rules in a single group.
    /// </summary>
    private JobRun Run(params string[] rules)
    {
        // The settings switch off debugging and the extra report copies. The severities element
        // maps level 3, which is used by every Rule, to "error".
        var profile = _harness.WriteFile("profiles/pdf.xml", $"""
            <profile name="Pdf job" format="AppBased" version="1.0" is_protected="false">
              <settings><setting name="r_editor_debug">false</setting><setting name="r_module_context_activity"></setting><setting name="r_invoke_item_context_activity"></setting><setting name="r_keep_raw_xml_reports">false</setting><setting name="r_report_copy_to_zip_application">false</setting></settings>
              <severities default_color="Green"><severity level="3" name="error" reportcolor="Red" /></severities>
              <group guid="g" id="G" name="Pdf" enabled="true" visible="true" progress_anchor="0" show_in_summary="true">{string.Concat(rules)}</group>
            </profile>
            """);
        // CreateDirectory returns the folder even when it already exists. This way a test that
        // wrote no app files still has a folder to run against.
        var run = _harness.RunJob(profile, Directory.CreateDirectory(Path.Combine(_harness.WorkFolder, "app")).FullName);
        // Only the job as a whole has to complete; the run output becomes the failure message.
        // Errors inside a single action are checked by the assertions that follow.
        Assert.True(run.Completed, run.Output);
        return run;
    }

    /// <summary>The non-empty finding texts of a check.</summary>
    private static string[] Findings(JobRun run, string checkId)
        => run.XmlReport.Descendants("check").Single(check => (string?)check.Element("id") == checkId)
            .Elements("findings").Elements("subject").Elements("finding").Select(finding => finding.Value).Where(text => text != "").ToArray();

    /// <summary>A rule that writes a variable to a file, read back with <see cref="Variable"/>.</summary>
    private string Dump(string variable) => Rule("dump_" + variable, WriteValueToFile, ("value", "{{" + variable + "}}"), ("save_to_file", Path.Combine(_harness.WorkFolder, variable + ".txt")), ("encoding", "utf-8"));

    /// <summary>
    /// Reads back the file that the Dump rule for this variable wrote to
    /// WorkFolder/&lt;variable&gt;.txt.
    /// </summary>
    private string Variable(string variable) => File.ReadAllText(Path.Combine(_harness.WorkFolder, variable + ".txt"));

    /// <summary>
    /// Builds a path directly under WorkFolder. Names starting with "app/" land inside the folder
    /// that the job runs over.
    /// </summary>
    private string Output(string name) => Path.Combine(_harness.WorkFolder, name);

    [Fact]
    public void Bookmarks_are_listed_by_type_and_checked_for_existence()
    {
        // The sample has three bookmarks: one to page 1, one to a web site and one to a missing
        // file.
        var pdf = WriteSample();
        // The bare file has no /Outlines entry, so it has no bookmarks.
        var bare = WritePdf("bare.pdf", "", OnePage);
        var run = Run(
            Rule("many", FindBookmarks, ("pdf", pdf), ("type_list", "excessiveusage"), ("threshold", "2")),
            Rule("all", FindBookmarks, ("pdf", pdf), ("type_list", "*"), ("save_count_to", "p_count")),
            Rule("web", FindBookmarks, ("pdf", pdf), ("type_list", "extwww")),
            Rule("broken", FindBookmarks, ("pdf", pdf), ("type_list", "broken")),
            Rule("exists", CheckBookmarkExistence, ("pdf", pdf), ("page_threshold", "2")),
            Rule("none", CheckBookmarkExistence, ("pdf", bare), ("page_threshold", "0"), ("save_result_to", "p_none")),
            Rule("junk", FindBookmarks, ("pdf", _harness.WriteFile("app/junk.pdf", "not a pdf")), ("type_list", "*")),
            Rule("missing", FindBookmarks, ("pdf", Output("app/missing.pdf")), ("type_list", "*")),
            Dump("p_count"), Dump("p_none"));

        // Three bookmarks exceed the threshold of 2, so the finding carries the file and the
        // count.
        Assert.Equal(new[] { pdf, "3", "3" }, Findings(run, "many"));
        Assert.Equal("3", Variable("p_count"));
        // With "*" each bookmark contributes its title, and the two external ones also contribute
        // their targets. The internal bookmark to page 1 adds no target text.
        Assert.Equal(new[] { pdf, "Introduction", pdf, "Web site", "https://example.org/", pdf, "Annex", "missing.pdf" }, Findings(run, "all"));
        Assert.Equal(new[] { pdf, "Web site", "https://example.org/" }, Findings(run, "web"));
        Assert.Equal(new[] { pdf, "Annex", "missing.pdf" }, Findings(run, "broken"));
        // The sample has three pages, more than page_threshold 2, and it has bookmarks, so nothing
        // is reported.
        Assert.Empty(Findings(run, "exists"));
        // The one-page bare file exceeds page_threshold 0 and has no bookmarks. The result and the
        // finding both carry 1, which matches its single page.
        Assert.Equal("no bookmarks|1", Variable("p_none"));
        Assert.Equal(new[] { bare, "1" }, Findings(run, "none"));
        // A file that cannot be parsed is reported by its path alone.
        Assert.Equal(new[] { Output("app/junk.pdf") }, Findings(run, "junk"));
        // A file that does not exist produces no findings at all.
        Assert.Empty(Findings(run, "missing"));
    }

    [Fact]
    public void Hyperlinks_are_counted_and_broken_targets_and_destinations_found()
    {
        var pdf = WriteSample();
        // With other.pdf present, the link into it is no longer broken by a missing file. Its
        // named destination "nowhere" still cannot be resolved, and that is what the "dest" rule
        // reports.
        WritePdf("other.pdf", "", OnePage);
        var run = Run(
            Rule("many", FindHyperlinks, ("pdf", pdf), ("type_list", "excessiveusage"), ("threshold", "2")),
            Rule("all", FindHyperlinks, ("pdf", pdf), ("type_list", "*"), ("save_count_to", "p_count")),
            Rule("broken", FindHyperlinks, ("pdf", pdf), ("type_list", "broken")),
            Rule("dest", FindHyperlinks, ("pdf", pdf), ("type_list", "destproblem")),
            Rule("web", FindHyperlinks, ("pdf", pdf), ("type_list", "extwww"), ("save_matching_count_to", "p_web")),
            Rule("syntax", FindHyperlinks, ("pdf", pdf), ("type_list", "*"), ("invalid_link_syntax", "/page$")),
            Dump("p_count"), Dump("p_web"));

        // Page 1 of the sample holds all four link annotations.
        Assert.Equal("4", Variable("p_count"));
        Assert.Equal("1", Variable("p_web"));
        // Page numbers in findings are padded to six digits; "000001" is the first page.
        Assert.Equal(new[] { pdf, "000001", "missing.pdf" }, Findings(run, "broken"));
        Assert.Equal(new[] { pdf, "000001", "other.pdf" }, Findings(run, "dest"));
        // The regex "/page$" matches only the URI that ends in "/page". The slice [^3..] takes the
        // last three findings, because "*" reports the other links before it.
        Assert.Equal(new[] { pdf, "000001", "https://example.org/page" }, Findings(run, "syntax")[^3..]);
        // Four links exceed the threshold of 2.
        Assert.Equal(new[] { pdf, "4", "4" }, Findings(run, "many"));
    }

    [Fact]
    public void Fast_web_view_is_reported_missing_only_where_the_file_is_not_linearized()
    {
        var pdf = WriteSample();
        var linearized = WritePdf("linearized.pdf", "", OnePage);
        // Adds the linearization dictionary in front of the file and moves every offset, so the
        // file still parses.
        Linearize(linearized);
        var run = Run(Rule("fwv", CheckFastWebView, ("pdf", pdf), ("save_result_to", "p_fwv")), Rule("lin", CheckFastWebView, ("pdf", linearized)), Dump("p_fwv"));

        // The sample has no linearization dictionary, so it is reported by its path, and the saved
        // result says why.
        Assert.Equal(new[] { pdf }, Findings(run, "fwv"));
        Assert.Equal("not linearized", Variable("p_fwv"));
        Assert.Empty(Findings(run, "lin"));
    }

    [Fact]
    public void Fast_web_view_of_a_missing_file_is_only_logged_and_the_job_goes_on()
    {
        var pdf = WriteSample();
        // The missing file comes first. The second rule still reporting shows that the job went on
        // after the failure.
        var run = Run(Rule("missing", CheckFastWebView, ("pdf", Output("app/missing.pdf")), ("save_result_to", "p_fwv")), Rule("fwv", CheckFastWebView, ("pdf", pdf)));

        Assert.Empty(Findings(run, "missing"));
        Assert.Equal(new[] { pdf }, Findings(run, "fwv"));
    }

    [Fact]
    public void Page_dimensions_are_measured_and_checked_against_A4_and_Letter()
    {
        var pdf = WriteSample();
        var run = Run(
            Rule("get", GetPageDimensions, ("pdf", pdf), ("page_number", "*"), ("save_result_to_file", Output("dims.xml"))),
            Rule("get1", GetPageDimensions, ("pdf", pdf), ("page_number", "1"), ("save_result_to_file", Output("dims1.xml"))),
            Rule("check", CheckPageDimensions, ("pdf", pdf), ("page_number", "*"), ("allow_mix", "true")),
            Rule("mixed", CheckPageDimensions, ("pdf", pdf), ("page_number", "*")),
            Rule("page2", CheckPageDimensions, ("pdf", pdf), ("page_number", "1"), ("save_result_to", "p_page2")),
            Rule("page3", CheckPageDimensions, ("pdf", pdf), ("page_number", "2"), ("save_result_to", "p_page3")),
            Dump("p_page2"), Dump("p_page3"));

        // Width and height are the MediaBox sizes in points, one element per page, in page order.
        var pages = XDocument.Load(Output("dims.xml")).Root!.Elements("page").Select(page => $"{page.Attribute("width")?.Value}x{page.Attribute("height")?.Value}");
        Assert.Equal(new[] { "612x792", "595x842", "300x300" }, pages);
        // One page is named by the same zero-based number as in CheckPageDimensions, and numbered as in the all-pages output.
        var page1 = XDocument.Load(Output("dims1.xml")).Root!.Elements("page").Select(page => $"{page.Attribute("number")?.Value}:{page.Attribute("width")?.Value}x{page.Attribute("height")?.Value}");
        // page_number "1" picks the second page, 595x842, and the output numbers it 2.
        Assert.Equal(new[] { "2:595x842" }, page1);
        // With allow_mix, Letter and A4 pages are both accepted, so only the 300x300 page 3 is
        // reported.
        Assert.Equal(new[] { pdf, "3" }, Findings(run, "check"));
        // Without allow_mix, page 1 (Letter) sets the size, and pages 2 and 3 are reported as
        // different from it.
        Assert.Equal(new[] { pdf, "2, 3" }, Findings(run, "mixed"));
        // The zero-based page 1 is 595x842, which is named A4.
        Assert.Equal("A4", Variable("p_page2"));
        // The zero-based page 2 is 300x300, which matches neither size and is named Invalid.
        Assert.Equal("Invalid", Variable("p_page3"));
    }

    [Fact]
    public void Fonts_of_the_page_resources_are_listed_and_non_standard_ones_reported()
    {
        var pdf = WriteSample();
        var run = Run(
            Rule("all", FindNonStandardFonts, ("pdf", pdf), ("check_type", "list_all")),
            Rule("nonstd", FindNonStandardFonts, ("pdf", pdf), ("check_type", "not_embedded"), ("save_result_to", "p_fonts")),
            Rule("valid", FindNonStandardFonts, ("pdf", pdf), ("check_type", "not_embedded"), ("valid_fonts_list", "ComicNeue")),
            Dump("p_fonts"));

        // Each font of the page resources is listed once as [name,count], sorted by name. Page 3
        // refers to F1 again, yet Helvetica is counted once.
        Assert.Equal(new[] { pdf, "[ComicNeue,1] [Helvetica,1]" }, Findings(run, "all"));
        // ComicNeue has no embedded font file and is not a standard font, so it is the only one
        // reported. Helvetica is a standard font and is not reported.
        Assert.Equal("[ComicNeue]", Variable("p_fonts"));
        // Naming ComicNeue in valid_fonts_list accepts it, so nothing is left to report.
        Assert.Empty(Findings(run, "valid"));
    }

    [Fact]
    public void Text_in_other_colors_is_found_without_a_tolerance_and_rectified_without_a_report()
    {
        // The one page shows text in red ("1 0 0 rg"), while the rules expect black.
        var pdf = WritePdf("colors.pdf", "", [.. OnePage[..2], "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Contents 4 0 R /Resources << /Font << /F1 5 0 R >> >> >>",
            Stream("BT /F1 24 Tf 1 0 0 rg 72 700 Td (Red words here) Tj ET"), "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"]);
        var run = Run(
            Rule("find", FindIncorrectFontColors, ("pdf", pdf), ("color_for_text", "Black"), ("show_in_report", "true")),
            Rule("rectify", FindIncorrectFontColors, ("pdf", pdf), ("color_for_text", "Black"), ("rectify_text_color", "true")),
            Rule("again", FindIncorrectFontColors, ("pdf", pdf), ("color_for_text", "Black"), ("show_in_report", "true")));

        // Without a tolerance the red text is found, and the finding carries the file and the
        // count 1.
        Assert.Equal(new[] { pdf, "1" }, Findings(run, "find"));
        // The rectify rule rewrote the color, so running the same check again finds nothing.
        Assert.Empty(Findings(run, "again"));
    }

    [Fact]
    public void Blank_pages_are_found_and_margins_narrow_the_area_looked_at()
    {
        // Page 2 of the sample has no /Contents stream, so it is blank.
        var pdf = WriteSample();
        var run = Run(
            Rule("blank", FindBlankPages, ("pdf", pdf), ("save_result_to_file", Output("blank.xml")), ("show_in_report", "true")),
            Rule("margins", FindBlankPages, ("pdf", pdf), ("pages", "2-3"), ("margin_left", "40"), ("save_result_to_file", Output("margins.xml"))));

        static string[] Blank(string file) => XDocument.Load(file).Root!.Elements("page").Select(page => page.Attribute("number")!.Value).ToArray();
        // The result file numbers pages from 1, so only the second page is listed.
        Assert.Equal(new[] { "2" }, Blank(Output("blank.xml")));
        Assert.Equal(new[] { pdf, "2" }, Findings(run, "blank"));
        // Page 3's only text starts at x = 20, inside the 40-point left margin. Once that margin
        // is left out, page 3 counts as blank together with page 2.
        Assert.Equal(new[] { "2", "3" }, Blank(Output("margins.xml")));
    }

    [Fact]
    public void Info_items_are_read_and_set_and_removed_items_are_saved_and_read_back()
    {
        var pdf = WriteSample();
        // Needs the user password "secret" to open. The "closed" rule below tries to set an item
        // on it anyway.
        var closed = WriteEncrypted("closed.pdf", permissions: -4, userPassword: "secret");
        // The bytes are kept so the final assertion can show the protected file was left
        // untouched.
        var untouched = File.ReadAllBytes(closed);
        var run = Run(
            Rule("closed", SetPDFInfoItem, ("pdf", closed), ("item_name", "Subject"), ("item_value", "Opened without its password")),
            Rule("title", GetPDFInfoItem, ("pdf", pdf), ("item_name", "Title"), ("save_value_to", "p_title")),
            Rule("set", SetPDFInfoItem, ("pdf", pdf), ("item_name", "Subject"), ("item_value", "Checked \u00e9"), ("save_success_to", "p_set")),
            Rule("subject", GetPDFInfoItem, ("pdf", pdf), ("item_name", "Subject"), ("save_value_to", "p_subject")),
            Rule("author", GetPDFInfoItem, ("pdf", pdf), ("item_name", "Author"), ("save_value_to", "p_author")),
            Rule("unknown", GetPDFInfoItem, ("pdf", pdf), ("item_name", "NoSuchItem"), ("report_error", "true"), ("save_success_to", "p_unknown")),
            Dump("p_title"), Dump("p_set"), Dump("p_subject"), Dump("p_author"), Dump("p_unknown"),
            Rule("remove", RemoveInfoItem, ("pdf", pdf), ("item_name", "Author"), ("save_success_to", "p_removed")),
            Rule("removed", GetPDFInfoItem, ("pdf", pdf), ("item_name", "Author"), ("save_value_to", "p_author")),
            Rule("remove_again", RemoveInfoItem, ("pdf", pdf), ("item_name", "Author"), ("report_error", "true")),
            Rule("after", GetPDFInfoItem, ("pdf", pdf), ("item_name", "Subject"), ("save_value_to", "p_after")),
            Dump("p_removed"), Rule("dump_author2", WriteValueToFile, ("value", "[{{p_author}}]"), ("save_to_file", Output("author2.txt"))), Dump("p_after"));

        // The Title is stored as a UTF-16 hex string with a byte-order mark, and it is read back
        // as text.
        Assert.Equal("Sample dossier", Variable("p_title"));
        Assert.Equal("True", Variable("p_set"));
        // A non-ASCII character survives the write and the read.
        Assert.Equal("Checked \u00e9", Variable("p_subject"));
        // This value is dumped before the Author item is removed. Later rules write p_author
        // again, and dump_author2 reads the new value.
        Assert.Equal("Tester", Variable("p_author"));
        // An unknown item name gives False, and report_error adds a finding with the reason.
        Assert.Equal("False", Variable("p_unknown"));
        Assert.Contains("Unknown metadata item name", Findings(run, "unknown"));
        Assert.Equal("true", Variable("p_removed"));
        // After the removal the same variable is saved empty. The brackets make the empty value
        // visible in the file.
        Assert.Equal("[]", File.ReadAllText(Output("author2.txt")));
        // A second removal finds nothing to remove and reports the item by name.
        Assert.Contains("Item not found: Author", run.XmlReport.Descendants("check").Single(check => (string?)check.Element("id") == "remove_again").Value);
        // Removing Author left the Subject set earlier unchanged.
        Assert.Equal("Checked \u00e9", Variable("p_after"));
        // No temporary copy with the .~pdf extension is left beside the file.
        Assert.False(File.Exists(Path.ChangeExtension(pdf, ".~pdf")));
        // A file opened without its user password is not written over.
        Assert.Equal(untouched, File.ReadAllBytes(closed));
    }

    [Fact]
    public void Info_item_of_an_unreadable_file_is_reported_and_saved_as_the_error()
    {
        // Plain text in a .pdf file, so opening it fails.
        var junk = _harness.WriteFile("app/junk.pdf", "not a pdf");
        var run = Run(Rule("junk", GetPDFInfoItem, ("pdf", junk), ("item_name", "Title"), ("report_error", "true"), ("save_error_to", "p_error")), Dump("p_error"));

        var subject = run.XmlReport.Descendants("check").Single(check => (string?)check.Element("id") == "junk").Descendants("subject").Single();
        // The subject carries the reason in details and the file path in finding.
        Assert.Equal(("Document(s) could not be opened", junk), ((string?)subject.Element("details"), (string?)subject.Element("finding")));
        // save_error_to receives the path of the file that could not be opened.
        Assert.Equal(junk, Variable("p_error"));
    }

    [Fact]
    public void Modification_date_is_read_under_its_accepted_name()
    {
        // The Info dictionary is object 4, the first object after OnePage. It holds only /ModDate.
        var pdf = WritePdf("dated.pdf", "/Info 4 0 R", [.. OnePage, "<< /ModDate (D:20260102030405Z) >>"]);
        Run(Rule("modified", GetPDFInfoItem, ("pdf", pdf), ("item_name", "ModifyDate"), ("save_value_to", "p_modified")), Dump("p_modified"));

        // The date comes back as the raw PDF date string, without being parsed.
        Assert.Equal("D:20260102030405Z", Variable("p_modified"));
    }

    [Fact]
    public void Annotations_other_than_links_are_found_and_removed_by_type()
    {
        var pdf = WriteSample();
        var run = Run(
            Rule("find", FindAnnotations, ("pdf", pdf), ("save_result_to", "p_notes")),
            Rule("remove", RemoveAnnotations, ("pdf", pdf), ("annotation_types", "Text"), ("show_in_report", "true")),
            Rule("again", FindAnnotations, ("pdf", pdf)),
            Rule("links", FindHyperlinks, ("pdf", pdf), ("type_list", "excessiveusage"), ("save_count_to", "p_links")),
            Dump("p_notes"), Dump("p_links"));

        // Link annotations are skipped, so only the Text note on page 3 is found, with its
        // contents.
        Assert.Equal(new[] { pdf, "000003", "Please check" }, Findings(run, "find"));
        Assert.Equal("Please check|", Variable("p_notes"));
        // The finding for removing Text annotations carries the file, then 3 and 1.
        Assert.Equal(new[] { pdf, "3", "1" }, Findings(run, "remove"));
        Assert.Empty(Findings(run, "again"));
        // Removing Text annotations left all four link annotations in place.
        Assert.Equal("4", Variable("p_links"));
    }

    [Fact]
    public void Each_nested_action_of_an_annotation_keeps_its_own_type()
    {
        // One link annotation whose URI action is followed by a JavaScript action through /Next.
        var pdf = WritePdf("nested.pdf", "", [.. OnePage[..2], "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Annots [4 0 R] >>",
            "<< /Type /Annot /Subtype /Link /Rect [72 600 200 620] /Border [0 0 0] /A << /S /URI /URI (https://example.org/) /Next << /S /JavaScript /JS (app.alert(1);) >> >> >>"]);
        Run(Rule("uri", FindAnnotations2, ("pdf", pdf), ("action_types", "URI"), ("process_multi_actions", "true"), ("save_result_to_file", Output("uri.xml"))));

        // Only the URI action matches action_types, so the chained JavaScript action adds no
        // second element.
        Assert.Single(XDocument.Load(Output("uri.xml")).Root!.Elements("annotation"));
    }

    [Fact]
    public void Attachments_are_removed_and_the_file_stays_readable()
    {
        var pdf = WriteSample();
        var run = Run(
            Rule("remove", RemoveAttachments, ("pdf", pdf), ("show_in_report", "true"), ("save_success_to", "p_removed")),
            Rule("again", RemoveAttachments, ("pdf", pdf), ("show_in_report", "true")),
            Rule("title", GetPDFInfoItem, ("pdf", pdf), ("item_name", "Title"), ("save_value_to", "p_title")),
            Dump("p_title"), Dump("p_removed"));

        // The name of the removed attachment is reported.
        Assert.Equal(new[] { pdf, "notes.txt" }, Findings(run, "remove"));
        Assert.Equal("true", Variable("p_removed"));
        Assert.Empty(Findings(run, "again"));
        // The rewritten file still opens, and its Info items are intact.
        Assert.Equal("Sample dossier", Variable("p_title"));
        // The attachment's name no longer appears anywhere in the file's bytes.
        Assert.DoesNotContain("notes.txt", File.ReadAllText(pdf, Encoding.Latin1));
    }

    [Fact]
    public void Initial_view_is_read_from_the_catalog_and_set_to_the_default()
    {
        // The default catalog has /PageMode /UseOutlines and no /PageLayout or /OpenAction.
        var good = WriteSample("good.pdf");
        // Sets a two-column layout and a hidden bookmarks pane, and opens page 1 (object 3) at
        // zoom 2.
        var bad = WriteSample("bad.pdf", "/PageMode /UseNone /PageLayout /TwoColumnLeft /OpenAction [3 0 R /XYZ 0 792 2]");
        var run = Run(
            Rule("good", CheckInitialView, ("pdf", good), ("options", "layout,bookmarks_pane")),
            Rule("set_good", SetLayoutAndMagnification, ("pdf", good), ("save_success_to", "p_good")),
            Rule("bad", CheckInitialView, ("pdf", bad), ("options", "layout,bookmarks_pane"), ("save_result_to", "p_bad")),
            Rule("get", GetLayoutAndMagnification, ("pdf", bad), ("save_layout_to", "p_layout"), ("save_magnification_to", "p_zoom"), ("save_navigationmode_to", "p_mode")),
            Rule("dump", WriteValueToFile, ("value", "{{p_layout}} {{p_zoom}} {{p_mode}}"), ("save_to_file", Output("before.txt"))),
            Rule("set", SetLayoutAndMagnification, ("pdf", bad), ("save_success_to", "p_set")),
            Rule("again", CheckInitialView, ("pdf", bad), ("options", "layout,bookmarks_pane")),
            Rule("get2", GetLayoutAndMagnification, ("pdf", bad), ("save_layout_to", "p_layout"), ("save_magnification_to", "p_zoom"), ("save_navigationmode_to", "p_mode")),
            Rule("dump2", WriteValueToFile, ("value", "{{p_layout}} {{p_zoom}} {{p_mode}}"), ("save_to_file", Output("after.txt"))),
            Dump("p_bad"), Dump("p_good"));

        Assert.Empty(Findings(run, "good"));
        // The action reports success on the already-good file too.
        Assert.Equal("True", Variable("p_good"));
        // Each problem is written as a bracketed key, in the order layout, then bookmarks pane.
        Assert.Equal("[layout][bookmarks_but_pane_not_visible]", Variable("p_bad"));
        // One subject per problem, each with the file as its finding.
        Assert.Equal(2, Findings(run, "bad").Count(text => text == bad));
        // "Page:1/Zoom:2" comes from /OpenAction [3 0 R /XYZ 0 792 2]: object 3 is the first page,
        // and the last number is the zoom.
        Assert.Equal("TwoColumnLeft Page:1/Zoom:2 UseNone", File.ReadAllText(Output("before.txt")));
        Assert.Equal(new[] { bad, "Opening settings have been updated." }, Findings(run, "set"));
        Assert.Empty(Findings(run, "again"));
        // After the reset the layout and zoom read back as "null", and the navigation mode is
        // UseOutlines.
        Assert.Equal("null null UseOutlines", File.ReadAllText(Output("after.txt")));
    }

    [Fact]
    public void Protection_reports_a_needed_password_encryption_owner_password_and_denied_rights()
    {
        var plain = WriteSample();
        // Allows modifying, commenting, forms, accessibility and assembly; denies printing (both kinds) and copying.
        var locked = WriteEncrypted("locked.pdf", permissions: unchecked((int)0xFFFFF0C0) | 0x728);
        // Same handler, but a user password is needed to open it.
        var closed = WriteEncrypted("closed.pdf", permissions: -4, userPassword: "secret");
        var run = Run(
            Rule("plain", CheckProtection, ("pdf", plain), ("check_mode", "encrypted, no_print, owner_password")),
            Rule("plain_text", CheckProtection, ("pdf", plain), ("check_mode", "encrypted, no_print, owner_password"), ("report_text", "Protected")),
            Rule("listed", CheckProtection, ("pdf", locked), ("check_mode", "encrypted"), ("ignore_file_list", "other.pdf,")),
            Rule("locked", CheckProtection, ("pdf", locked), ("check_mode", "encrypted, no_print, no_copy_content, no_modify_content, owner_password"), ("save_result_to", "p_locked")),
            Rule("closed", CheckProtection, ("pdf", closed), ("check_mode", "cannot_open, encrypted, owner_password"), ("save_result_to", "p_closed")),
            Dump("p_locked"), Dump("p_closed"));

        Assert.Empty(Findings(run, "plain"));
        Assert.Empty(Findings(run, "plain_text"));
        // An empty entry of the ignore list (trailing comma) ignores nothing.
        Assert.Equal(new[] { locked, "The document is encrypted. " }, Findings(run, "listed"));
        // The messages come in this order, each ending with a space. An empty password is not
        // asked for, so the file opens and its rights can be read.
        var expected = "Printing is denied. " + "Copying content is denied. " + "The document is encrypted. " + "The document has an owner password. ";
        Assert.Equal(new[] { locked, expected }, Findings(run, "locked"));
        Assert.Equal(expected, Variable("p_locked"));

        var needed = run.XmlReport.Descendants("check").Single(check => (string?)check.Element("id") == "closed").Descendants("subject").Single();
        // The file cannot be opened without its password, so this single subject is the only
        // finding.
        Assert.Equal(("The document requires a password to open", closed), ((string?)needed.Element("details"), (string?)needed.Element("finding")));
        // The saved result names the missing open password in brackets.
        Assert.Equal("[Open Password]", Variable("p_closed"));
    }

    [Fact]
    public void Corrupted_files_are_flagged_and_a_sound_password_protected_one_is_not()
    {
        var junk = _harness.WriteFile("app/junk.pdf", "not a pdf");
        var sound = WriteSample();
        var closed = WriteEncrypted("closed.pdf", permissions: -4, userPassword: "secret");
        // The same protected file with its startxref pointing nowhere: the table has to be rebuilt.
        var damaged = WriteEncrypted("damaged.pdf", permissions: -4, userPassword: "secret");
        // startxref is set to 7, which points into the header and not at the xref keyword. A
        // reader that follows it finds no table.
        File.WriteAllText(damaged, Regex.Replace(File.ReadAllText(damaged, Encoding.Latin1), @"(?<=startxref\n)\d+", "7"), Encoding.Latin1);
        var run = Run(
            Rule("junk", FindCorrupted, ("pdf", junk), ("save_result_to", "p_junk")),
            Rule("sound", FindCorrupted, ("pdf", sound), ("save_result_to", "p_sound")),
            Rule("closed", FindCorrupted, ("pdf", closed), ("save_result_to", "p_closed")),
            Rule("damaged", FindCorrupted, ("pdf", damaged), ("save_result_to", "p_damaged")),
            Dump("p_junk"), Dump("p_sound"), Dump("p_closed"), Dump("p_damaged"));

        // The saved result and the finding are joined into one sequence so a single assertion
        // covers both.
        Assert.Equal(new[] { "corrupted", junk }, new[] { Variable("p_junk") }.Concat(Findings(run, "junk")));
        // A readable file and a password-protected file both leave the result empty.
        Assert.Equal(("", ""), (Variable("p_sound"), Variable("p_closed")));
        Assert.Empty(Findings(run, "sound").Concat(Findings(run, "closed")));
        // Only the startxref differs from the "closed" file, yet this one is flagged.
        Assert.Equal(new[] { "corrupted", damaged }, new[] { Variable("p_damaged") }.Concat(Findings(run, "damaged")));
    }

    [Fact]
    public void Signatures_are_listed_with_their_signer_and_verified()
    {
        // false selects the detached CMS signature.
        var pdf = WriteSigned("signed.pdf", "CN=Test Signer", false);
        // true selects the legacy form, with the certificate in /Cert.
        var pkcs1 = WriteSigned("signed-pkcs1.pdf", "CN=Legacy Signer", true);
        var run = Run(
            Rule("list", FindSignatures, ("pdf", pdf), ("save_result_to", "p_list")),
            Rule("verify", FindSignatures, ("pdf", pdf), ("check_validity", "true"), ("save_result_to", "p_verified")),
            Rule("legacy", FindSignatures, ("pdf", pkcs1), ("check_validity", "true"), ("save_result_to", "p_legacy")),
            Dump("p_list_"), Dump("p_verified_"), Dump("p_legacy_"));

        // Exactly one signature is expected. Its SubFilter and Reason come from the signature
        // dictionary that WriteSigned wrote.
        var signature = Assert.Single(XDocument.Parse(Variable("p_list_")).Descendants("Signature"));
        Assert.Equal(("adbe.pkcs7.detached", "Approved"), ((string?)signature.Element("SubFilter"), (string?)signature.Element("Reason")));
        Assert.Equal("CN=Test Signer", Assert.Single(signature.Descendants("Signer")).Element("SubjectName")?.Value);
        var verified = Assert.Single(XDocument.Parse(Variable("p_verified_")).Descendants("Signer"));
        // The signed bytes are exactly the ByteRange, so the digest matches and SignatureValid is
        // true.
        Assert.Equal(("CN=Test Signer", "true"), (verified.Element("SubjectName")?.Value, verified.Element("ValidationResult")?.Element("SignatureValid")?.Value));
        var legacy = Assert.Single(XDocument.Parse(Variable("p_legacy_")).Descendants("Signer"));
        // The legacy signature is checked against the certificate taken from /Cert.
        Assert.Equal(("CN=Legacy Signer", "true"), (legacy.Element("SubjectName")?.Value, legacy.Element("ValidationResult")?.Element("SignatureValid")?.Value));
    }

    [Fact]
    public void Text_is_found_on_the_pages_it_stands_on()
    {
        var pdf = WriteSample();
        // "absent" is on no page, and each searched word is split off at the ";" separator.
        var run = Run(Rule("find", FindTextOnPages, ("pdf", pdf), ("text", "Zalvavia;Appendix;absent"), ("separator", ";"), ("save_result_to_file", Output("text.xml"))),
            Rule("both", FindTextOnPages, ("pdf", pdf), ("text", "Hello;Zalvavia"), ("separator", ";"), ("save_result_to_file", Output("both.xml"))));

        var pages = XDocument.Load(Output("text.xml")).Root!.Elements("page").Select(page => $"{page.Attribute("number")!.Value}:{page.Attribute("text_found")!.Value}");
        // Only pages with a hit are listed, so the blank page 2 does not appear.
        Assert.Equal(new[] { "1:Zalvavia", "3:Appendix" }, pages);
        // Every hit on a page is kept, not only the last one.
        var hits = XDocument.Load(Output("both.xml")).Root!.Elements("page").Single().Elements("hit").Select(hit => hit.Attribute("text_found")!.Value);
        Assert.Equal(new[] { "Hello", "Zalvavia" }, hits);
    }

    [Fact]
    public void A_document_stays_whole_when_its_temporary_copy_cannot_be_written()
    {
        // A folder stands where each job writes its temporary copy (<name>.~pdf), so saving the copy fails.
        var files = new[] { WriteSample("info.pdf"), WriteSample("view.pdf", "/PageMode /UseNone"), WriteSample("attached.pdf"), WriteSample("noted.pdf") };
        // The bytes before the job, compared at the end.
        var contents = files.Select(File.ReadAllBytes).ToArray();
        // Each folder takes the name the temporary copy would get, such as info.~pdf.
        foreach (var file in files)
            Directory.CreateDirectory(Path.ChangeExtension(file, ".~pdf"));
        Run(
            Rule("info", RemoveInfoItem, ("pdf", files[0]), ("item_name", "Author")),
            Rule("view", SetLayoutAndMagnification, ("pdf", files[1])),
            Rule("attached", RemoveAttachments, ("pdf", files[2])),
            Rule("noted", RemoveAnnotations, ("pdf", files[3]), ("annotation_types", "Text")));

        // A file that is gone counts as empty content, so the comparison fails instead of
        // throwing.
        Assert.Equal(contents, files.Select(file => File.Exists(file) ? File.ReadAllBytes(file) : []));
    }

    [Fact]
    public void Success_is_not_reported_for_a_file_that_was_not_read_or_not_written()
    {
        var pdf = WriteSample();
        Run(
            Rule("js", FindAllJavaScript, ("pdf", Output("app/missing.pdf")), ("save_success_to", "p_js")),
            Rule("fields", GetAllFormFields, ("pdf", pdf), ("save_to_file", Output("no/such/folder/fields.xml")), ("save_success_to", "p_fields")),
            Dump("p_js"), Dump("p_fields"));

        // Each action writes its failure with its own casing.
        Assert.Equal(("false", "False"), (Variable("p_js"), Variable("p_fields")));
    }

    [Fact]
    public void Document_action_scripts_are_listed_in_the_details_also_without_a_result_variable()
    {
        // The catalog's /AA holds a JavaScript action under WC. OnePage[1..] supplies objects 2
        // and 3.
        var pdf = WritePdf("scripted.pdf", "", ["<< /Type /Catalog /Pages 2 0 R /AA << /WC << /S /JavaScript /JS (this.dirty = false;) >> >> >>", .. OnePage[1..]]);
        Run(Rule("js", FindDocumentLevelJavaScript, ("pdf", pdf), ("save_details_to", "p_details")), Dump("p_details"));

        // The details name the trigger key, even though no result variable is given.
        Assert.Equal("Document Action JavaScript found for WC.", Variable("p_details"));
    }

    [Fact]
    public void Attachments_of_a_document_that_is_no_portfolio_are_reported_as_invalid_with_the_report_text()
    {
        var pdf = WriteSample();
        // The sample has an attachment but no portfolio entries, so its attachment counts as
        // invalid.
        var run = Run(Rule("attached", FindPortfolio, ("pdf", pdf), ("report_text", "Attachments to remove")));

        var subject = run.XmlReport.Descendants("check").Single(check => (string?)check.Element("id") == "attached").Descendants("subject").Single();
        // report_text replaces the finding text, while the details keep the reason.
        Assert.Equal(("Invalid attachments found", "Attachments to remove"), ((string?)subject.Element("details"), (string?)subject.Element("finding")));
    }

    [Fact]
    public void Files_in_add_info_need_no_link_from_the_main_toc_also_with_an_ignore_list()
    {
        // The TOC links only to linked.pdf in its own folder.
        var gtoc = WritePdf("vnees/gtoc.pdf", "",
            "<< /Type /Catalog /Pages 2 0 R >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Annots [4 0 R] >>",
            "<< /Type /Annot /Subtype /Link /Rect [72 600 200 620] /Border [0 0 0] /A << /S /GoToR /F (linked.pdf) /D [0 /Fit] >> >>");
        WritePdf("vnees/linked.pdf", "", OnePage);
        // Nothing links to this file, so it is the one expected finding.
        var lonely = WritePdf("vnees/lonely.pdf", "", OnePage);
        // Files under add-info need no link.
        WritePdf("vnees/add-info/extra.pdf", "", OnePage);
        // Not linked, but named in ignore_file_list.
        _harness.WriteFile("app/vnees/unused.txt", "not linked, ignored");
        var run = Run(Rule("toc", CheckVNeeS010, ("toc_file", gtoc), ("ignore_file_list", "unused.txt")));

        // Findings that are the TOC's own path are filtered out, so only the missing-link messages
        // are compared.
        Assert.Equal(new[] { "Missing link to " + lonely }, Findings(run, "toc").Where(text => text != gtoc));
    }

    [Fact]
    public void Files_linked_from_a_module_toc_in_a_top_level_folder_are_found_and_add_info_stays_exempt()
    {
        // One-page PDF whose only link is a GoToR to target, taken relative to the TOC's folder.
        string Toc(string name, string target) => WritePdf(name, "", [.. OnePage[..2], "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Annots [4 0 R] >>",
            $"<< /Type /Annot /Subtype /Link /Rect [72 600 200 620] /Border [0 0 0] /A << /S /GoToR /F ({target}) /D [0 /Fit] >> >>"]);
        // The top TOC links into folder m, to the module TOC there.
        Toc("gtoc.pdf", "m/m2-toc.pdf");
        // The module TOC links to doc.pdf in its own folder, m.
        Toc("m/m2-toc.pdf", "doc.pdf");
        WritePdf("m/doc.pdf", "", OnePage);
        var lonely = WritePdf("m/lonely.pdf", "", OnePage);
        WritePdf("add-info/extra.pdf", "", OnePage);
        _harness.WriteFile("app/unused.txt", "not linked, ignored");
        // No toc_file is given, and the check still finds doc.pdf through both TOCs.
        var run = Run(Rule("toc", CheckVNeeS011, ("ignore_file_list", "unused.txt")));

        // Only lonely.pdf is reported; extra.pdf under add-info and unused.txt are not.
        Assert.Equal(new[] { "Missing link to " + lonely }, Findings(run, "toc"));
    }

    [Fact]
    public void A_module_toc_that_cannot_be_opened_does_not_stop_the_check_of_the_others()
    {
        // Folders are read level by level, so the damaged TOC at the top comes first.
        _harness.WriteFile("app/m2-toc.pdf", "not a pdf");
        // A working module TOC one level down, linking to doc.pdf.
        WritePdf("m/m2-toc.pdf", "", [.. OnePage[..2], "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Annots [4 0 R] >>",
            "<< /Type /Annot /Subtype /Link /Rect [72 600 200 620] /Border [0 0 0] /A << /S /GoToR /F (doc.pdf) /D [0 /Fit] >> >>"]);
        WritePdf("m/doc.pdf", "", OnePage);
        var lonely = WritePdf("m/lonely.pdf", "", OnePage);
        // The name matches both the damaged top-level file and the working one in folder m.
        var run = Run(Rule("ctd", CheckVNeeS011Ctd, ("toc_file", "m2-toc.pdf")));

        // The damaged TOC may add its own findings, so Contains is used.
        Assert.Contains("Missing link to " + lonely, Findings(run, "ctd"));
    }

    [Fact]
    public void Files_of_the_ignore_list_need_no_link_from_a_module_toc()
    {
        // The module TOC links only to doc.pdf.
        WritePdf("m/m2-toc.pdf", "", [.. OnePage[..2], "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Annots [4 0 R] >>",
            "<< /Type /Annot /Subtype /Link /Rect [72 600 200 620] /Border [0 0 0] /A << /S /GoToR /F (doc.pdf) /D [0 /Fit] >> >>"]);
        WritePdf("m/doc.pdf", "", OnePage);
        var lonely = WritePdf("m/lonely.pdf", "", OnePage);
        // Sits in the module folder without a link. The ignore list exempts it.
        _harness.WriteFile("app/m/unused.txt", "not linked, ignored");
        // Both variants get the same TOC name and ignore list and are expected to give the same
        // result.
        var run = Run(Rule("ctd", CheckVNeeS011Ctd, ("toc_file", "m2-toc.pdf"), ("ignore_file_list", "unused.txt")),
            Rule("yapp", CheckVNeeS011CtdYapp, ("toc_file", "m2-toc.pdf"), ("ignore_file_list", "unused.txt")));

        // Findings that end with the TOC's own name are dropped before comparing.
        Assert.Equal(new[] { "Missing link to " + lonely }, Findings(run, "ctd").Where(text => !text.EndsWith("m2-toc.pdf")));
        Assert.Equal(new[] { "Missing link to " + lonely }, Findings(run, "yapp").Where(text => !text.EndsWith("m2-toc.pdf")));
    }

    /// <summary>A one-page PDF encrypted with the standard security handler (<see cref="StandardSecurity"/>).</summary>
    private string WriteEncrypted(string name, int permissions, string userPassword = "")
    {
        // Encrypt returns the trailer text and the encryption dictionary together.
        var (trailer, dictionary) = StandardSecurity.Encrypt(4, permissions, userPassword);
        // The dictionary becomes object 4, the object after OnePage's three, and the trailer text
        // goes into WritePdf's trailer.
        return WritePdf(name, trailer, [.. OnePage, dictionary]);
    }

    /// <summary>
    /// A one-page PDF signed as signers sign: a detached CMS signature (SHA-256, self-signed RSA
    /// certificate) over the ByteRange, or with <paramref name="pkcs1"/> a legacy adbe.x509.rsa_sha1
    /// one (the raw signature as an octet string, the certificate in /Cert), written into a /Contents
    /// placeholder larger than it, whose rest stays zeros.
    /// </summary>
    private string WriteSigned(string name, string subject, bool pkcs1)
    {
        // 8192 hex digits leave room for 4096 bytes of encoded signature. A longer encoding would
        // run past the closing ">".
        const int Room = 8192; // hex digits of /Contents
        // Fixed-width placeholder, so writing the real range later keeps every offset and the
        // length of the file.
        const string ByteRange = "[0 0000000000 0000000000 0000000000]";
        using var rsa = System.Security.Cryptography.RSA.Create(2048);
        // The certificate is valid from a day ago to a year ahead, so it is already valid when
        // checked. It is converted to a BouncyCastle certificate for CmsSignedDataGenerator and
        // /Cert.
        var certificate = DotNetUtilities.FromX509Certificate(new System.Security.Cryptography.X509Certificates.CertificateRequest(subject, rsa,
            System.Security.Cryptography.HashAlgorithmName.SHA256, System.Security.Cryptography.RSASignaturePadding.Pkcs1).CreateSelfSigned(DateTimeOffset.UtcNow.AddDays(-1), DateTimeOffset.UtcNow.AddYears(1)));
        // For the legacy form, the certificate's DER bytes go into /Cert as a hex string.
        var subFilter = pkcs1 ? $"/adbe.x509.rsa_sha1 /Cert <{Convert.ToHexString(certificate.GetEncoded())}>" : "/adbe.pkcs7.detached";
        // The AcroForm lists field 4, a signature widget on page 3, whose /V is the signature
        // dictionary, object 5.
        var path = WritePdf(name, "",
            "<< /Type /Catalog /Pages 2 0 R /AcroForm << /Fields [4 0 R] /SigFlags 3 >> >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            "<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Annots [4 0 R] >>",
            "<< /FT /Sig /T (Signature1) /Type /Annot /Subtype /Widget /Rect [0 0 0 0] /P 3 0 R /V 5 0 R >>",
            $"<< /Type /Sig /Filter /Adobe.PPKLite /SubFilter {subFilter} /Reason (Approved) /M (D:20260101120000Z) /ByteRange {ByteRange} /Contents <{new string('0', Room)}> >>");
        var bytes = File.ReadAllBytes(path);
        var text = Encoding.Latin1.GetString(bytes);
        // "/Contents <" has 11 characters, so start is the index of "<". end is the first byte
        // after ">". If "/Contents <" stood at 1000, start would be 1010, the digits 1011 to 9202,
        // ">" at 9203, and end 9204.
        int start = text.IndexOf("/Contents <") + 10, end = start + Room + 2;
        // The range covers everything but the <...> hex string, and PadRight keeps the
        // placeholder's length. It is written before signing because the range itself lies in the
        // signed bytes.
        Encoding.Latin1.GetBytes($"[0 {start} {end} {bytes.Length - end}]".PadRight(ByteRange.Length)).CopyTo(bytes, text.IndexOf(ByteRange));

        // The two parts of the range, joined in order: the bytes that get signed.
        byte[] signed = [.. bytes[..start], .. bytes[end..]], contents;
        if (pkcs1)
            contents = new DerOctetString(rsa.SignData(signed, System.Security.Cryptography.HashAlgorithmName.SHA256, System.Security.Cryptography.RSASignaturePadding.Pkcs1)).GetEncoded();
        else
        {
            var generator = new CmsSignedDataGenerator();
            // The signer uses the RSA key's private half with a SHA-256 digest. Adding the
            // certificate lets a verifier find the signer's key in the signature.
            generator.AddSigner(DotNetUtilities.GetRsaKeyPair(rsa).Private, certificate, CmsSignedGenerator.DigestSha256);
            generator.AddCertificate(certificate);
            // Generate is called without encapsulating the content, so the signature is detached
            // and the signed bytes stay in the file.
            contents = generator.Generate(new CmsProcessableByteArray(signed)).GetEncoded();
        }
        // The hex is written right after "<", and the unused rest of the placeholder stays as
        // zeros. The range and the file length do not change.
        Encoding.Latin1.GetBytes(Convert.ToHexString(contents)).CopyTo(bytes, start + 1);
        File.WriteAllBytes(path, bytes);
        return path;
    }
}
