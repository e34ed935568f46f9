/*
 * Drives the OfficeDocuments actions through the engine. Excel workbooks are opened or created,
 * filled, styled, merged, saved and turned into XML; Word documents are opened, read paragraph by
 * paragraph, or serialized to text. Rules come from GeneralTests.Rule and run through
 * UtilitiesTests.RunJob, and the tests read the returned values by the variable names they list.
 * Word inputs are written as raw OOXML parts into a zip by WriteDocx and WriteNumberedDocx, so
 * each test controls every element the reader meets. Saved workbooks are reopened as zip archives
 * to check their parts directly.
 */
using System.IO.Compression;
using System.Xml.Linq;
using Xunit;
using Zalvavia.Workflow.Engine.Testing;
using Zalvavia.Workflow.Engine.Tests;
using static Zalvavia.WorkflowExtensions.Tests.GeneralTests;
using static Zalvavia.WorkflowExtensions.Tests.UtilitiesTests;

namespace Zalvavia.WorkflowExtensions.Tests;

/// <summary>
/// The OfficeDocuments extension through the engine: Excel workbooks with EPPlus (images need
/// Debian's libgdiplus) and Word documents with DocumentFormat.OpenXml.
/// </summary>
public sealed class OfficeDocumentsTests : IDisposable
{
    /// <summary>
    /// Action ids of the Excel and Word actions.
    /// </summary>
    private const string Open = "800f787d-04cc-4da3-8a92-325229140bce", AddWorksheet = "0455c5f9-9e77-4a4d-98ac-9daa9d986fa5",
        SetContent = "9b19bda4-4a8f-4576-80cf-b64da48f2c65", GetContent = "f22ceb2f-d91d-4c35-a17b-a379c7ddce01", SetStyle = "fe838f26-6f94-4d30-99d7-0de7a4636b40",
        GetStyle = "b9f6a92d-649b-43d9-8015-29a8db22bf7a", Merge = "9027d8ec-ba16-4102-b1c5-de116837796c", Segment = "beb6603c-8d57-49f5-beec-03edbbb959af",
        AddImage = "f516abfa-83ac-40ca-a540-f0edaf8a37db", Save = "e9ce0fe3-314c-4114-8925-fa9b76295456", Close = "bb4fe381-93dc-4952-98f7-c708809c01c1",
        ExcelToXml = "e4a87a7c-d1fe-43dc-8f88-108bcfb9c9af", OpenWord = "b1c3059e-8bd7-417c-97f2-6a55fba49e51", NextParagraph = "b72a79ea-8e23-4336-8e17-a0d4b186d5a3",
        SerializeToText = "da17eb47-7a5c-4b3a-940a-f1c44088808f", CloseWord = "92a1a331-b916-4d0b-ac57-268d826cd80b";

    /// <summary>
    /// The WordprocessingML main namespace and the package relationships namespace, shared by both
    /// .docx builders.
    /// </summary>
    private const string W = "http://schemas.openxmlformats.org/wordprocessingml/2006/main", Rels = "http://schemas.openxmlformats.org/package/2006/relationships";

    /// <summary>
    /// Each test gets a fresh harness that Dispose releases.
    /// </summary>
    private readonly EngineHarness _harness = TestConfiguration.CreateHarness();

    public void Dispose() => _harness.Dispose();

    /// <summary>
    /// Puts file_path, the Data worksheet and the address before the extra parameters, so every
    /// cell rule built here targets sheet Data.
    /// </summary>
    private static XElement Cell(string id, string actionId, string file, string address, params (string, string)[] parameters)
        => Rule(id, actionId, [("file_path", file), ("worksheet", "Data"), ("address", address), .. parameters]);

    [Fact]
    public void Job_creates_writes_styles_saves_and_converts_a_workbook()
    {
        // book.xlsx does not exist yet; the first rule creates it because create_if_not_exists is
        // true.
        var book = Path.Combine(_harness.WorkFolder, "book.xlsx");
        var copy = Path.Combine(_harness.WorkFolder, "Copy.xlsx");
        var image = Path.Combine(_harness.WorkFolder, "logo.png");
        // Writes the image file that the AddImage rule inserts, from fixed base64 bytes.
        File.WriteAllBytes(image, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg=="));

        // After the save-as, the workbook stays open under Copy.xlsx, so close targets the copy
        // and reopen loads book.xlsx from disk again. Every later read therefore sees only what
        // was saved.
        var (_, v) = RunJob(_harness, ["p_open", "p_b3", "p_style_", "p_rich_", "p_image", "p_saved", "p_saved_as", "p_closed", "p_xml_"], [
            Rule("open", Open, ("file_path", book), ("create_if_not_exists", "true"), ("worksheet", "Data"), ("save_success_to", "p_open")),
            Rule("sheet", AddWorksheet, ("file_path", book), ("worksheet", "Summary")),
            Cell("a1", SetContent, book, "A1", ("value", "Name")), Cell("b1", SetContent, book, "B1", ("value", "Count")),
            Cell("a2", SetContent, book, "A2", ("value", "  alpha  beta ")), Cell("b2", SetContent, book, "B2", ("value", "21")),
            Cell("b3", SetContent, book, "B3", ("value", "=B2*2"), ("calculate_formulas", "true")),
            Cell("style", SetStyle, book, "A1:B1", ("background_color", "Yellow"), ("font_color", "#0000FF"), ("border_style", "Thin"), ("border", "bottom"),
                ("horizontal_alignment", "Center"), ("wrap_text", "true"), ("size_width", "20")),
            Cell("merge", Merge, book, "A5:B5"),
            Cell("seg1", Segment, book, "A6", ("text", "Bold "), ("is_bold", "true"), ("font_size", "12")),
            Cell("seg2", Segment, book, "A6", ("text", "plain")),
            Cell("image", AddImage, book, "D2", ("image_path", image), ("image_id", "logo"), ("size_width", "40"), ("size_height", "20"), ("save_success_to", "p_image")),
            Cell("getstyle", GetStyle, book, "B1", ("save_result_to", "p_style")),
            Cell("rich", GetContent, book, "A6", ("save_rich_text_to", "p_rich")),
            Rule("save", Save, ("file_path", book), ("save_success_to", "p_saved")),
            // Save As keeps the workbook open under the new path.
            Rule("saveas", Save, ("file_path", book), ("save_as", copy), ("save_success_to", "p_saved_as"), ("save_error_to", "p_saved_as")),
            Rule("close", Close, ("file_path", copy), ("save_success_to", "p_closed")),
            Rule("reopen", Open, ("file_path", book)),
            Cell("getb3", GetContent, book, "B3", ("save_result_to", "p_b3")),
            Rule("xml", ExcelToXml, ("file_path", book), ("worksheets", "Data"), ("clean_cell_values", "true"), ("row_to", "3"), ("save_result_to", "p_xml"))]);

        // These are the success flags of open, image, both saves and close. p_saved_as is the
        // target for both success and error, so a failed save-as would put a message there and the
        // compare would fail.
        Assert.Equal("true|true|true|true|true", $"{v["p_open"]}|{v["p_image"]}|{v["p_saved"]}|{v["p_saved_as"]}|{v["p_closed"]}", ignoreCase: true);
        // B3 is read from the reopened file, so the formula =B2*2 with B2 = 21 must have been
        // stored as 42 when the book was saved.
        Assert.Equal("42", v["p_b3"]);
        var style = XElement.Parse(v["p_style_"]!);
        // Yellow comes back as the hex colour #FFFFFF00. The border is set on the bottom only, as
        // Thin, and the cell is centred with wrapping on.
        Assert.Equal(("#FFFFFF00", "Thin", "Center", "true"), ((string)style.Element("BackgroundColor")!, (string)style.Element("Border")!.Element("Bottom")!.Element("Style")!,
            (string)style.Element("HorizontalAlignment")!, (string)style.Element("WrapText")!));
        var segments = XElement.Parse(v["p_rich_"]!).Elements().ToList();
        // A6 holds two segments. The second was given no font size and reads 11, not bold.
        Assert.Equal(["Bold |true|12", "plain|false|11"], segments.Select(s => $"{s.Element("Text")!.Value}|{s.Element("IsBold")!.Value}|{s.Element("FontSize")!.Value}"));
        // row_to 3 cuts off rows 5 and 6. clean_cell_values turns "  alpha  beta " into "alpha
        // beta". Row 3 has only column 2, because A3 is empty.
        Assert.Equal(new XElement("root", new XElement("sheet", new XAttribute("name", "Data"),
                new XElement("row", new XAttribute("id", "1"), Item(1, "Name"), Item(2, "Count")),
                new XElement("row", new XAttribute("id", "2"), Item(1, "alpha beta"), Item(2, "21")),
                new XElement("row", new XAttribute("id", "3"), Item(2, "42")))).ToString(), XElement.Parse(v["p_xml_"]!).ToString());
        // Both the saved book and the save-as copy must hold the image, both sheets in order, and
        // the merge.
        foreach (var file in new[] { book, copy })
        {
            using var saved = ZipFile.OpenRead(file);
            Assert.Contains(saved.Entries, entry => entry.FullName.StartsWith("xl/media/"));
            Assert.Equal(["Data", "Summary"], XDocument.Load(saved.GetEntry("xl/workbook.xml")!.Open()).Descendants().Where(e => e.Name.LocalName == "sheet").Select(e => (string)e.Attribute("name")!));
            // sheet1.xml is the first sheet, Data, where A5:B5 was merged.
            Assert.Contains("A5:B5", new StreamReader(saved.GetEntry("xl/worksheets/sheet1.xml")!.Open()).ReadToEnd());
        }

        // An expected item element: a column number with the cell's text.
        static XElement Item(int column, string value) => new("item", new XAttribute("column", column), value);
    }

    [Fact]
    public void Job_reads_a_word_document_paragraph_by_paragraph()
    {
        // Both the hyperlink and the external image relationship target this URL.
        var doc = WriteDocx("report.docx", "http://example.org/spec");

        var (_, v) = RunJob(_harness, ["p_refs", "p_1_", "p_2_", "p_4_", "p_5_", "p_more", "p_heading", "p_text", "p_closed", "p_closed_again"], [
            Rule("open", OpenWord, ("file_path", doc), ("save_external_references_to", "p_refs")),
            Rule("p1", NextParagraph, ("file_path", doc), ("save_result_to", "p_1")),
            Rule("p2", NextParagraph, ("file_path", doc), ("save_result_to", "p_2"), ("include_spl_text", "true")),
            Rule("p3", NextParagraph, ("file_path", doc)),
            Rule("p4", NextParagraph, ("file_path", doc), ("save_result_to", "p_4")),
            Rule("p5", NextParagraph, ("file_path", doc), ("save_result_to", "p_5")),
            Rule("p6", NextParagraph, ("file_path", doc), ("save_result_to", "p_6"), ("save_success_to", "p_more"), ("report_error", "true")),
            Rule("text", SerializeToText, ("file_path", doc), ("limit_to_style", "Heading1"), ("save_result_to", "p_heading")),
            Rule("all", SerializeToText, ("file_path", doc), ("save_result_to", "p_text")),
            Rule("close", CloseWord, ("file_path", doc), ("save_success_to", "p_closed")),
            Rule("again", CloseWord, ("file_path", doc), ("save_success_to", "p_closed_again"))]);

        // Two external relationships share this target, yet the variable holds it only once.
        Assert.Equal("http://example.org/spec", v["p_refs"]);
        // Without include_spl_text the paragraph XML holds only its text. Line endings are
        // normalised before the compare.
        Assert.Equal("<paragraph>\n  <text>First paragraph</text>\n</paragraph>", v["p_1_"]!.ReplaceLineEndings("\n"));
        var heading = XElement.Parse(v["p_2_"]!);
        // include_spl_text repeats the heading text under splText, and the bold run is marked with
        // styleCode bold.
        Assert.Equal(("Results", "Results"), ((string)heading.Element("text")!, (string)heading.Element("splText")!.Element("content")!));
        Assert.Equal("bold", (string)heading.Element("splText")!.Element("content")!.Attribute("styleCode")!);
        // Rule p3 consumed cell A1 without saving it, so p4 is cell B1, at column 1 and row 0
        // counted from zero.
        var cell = XElement.Parse(v["p_4_"]!);
        Assert.Equal(("B1", "1", "0"), ((string)cell.Element("text")!, (string)cell.Element("table")!.Element("column")!, (string)cell.Element("table")!.Element("row")!));
        // Runs inside a hyperlink are not paragraph text.
        Assert.Equal("End ", (string)XElement.Parse(v["p_5_"]!).Element("text")!);
        // All paragraph texts are joined without separators, cells included.
        Assert.Equal("First paragraphResultsA1B1End ", v["p_text"]);
        // p6 reads past the last paragraph, so p_more is false. limit_to_style Heading1 keeps only
        // Results. The second close fails because the document is already closed.
        Assert.Equal(("false", "Results", "true", "false"), (v["p_more"]!.ToLowerInvariant(), v["p_heading"], v["p_closed"]!.ToLowerInvariant(), v["p_closed_again"]!.ToLowerInvariant()));
    }

    [Fact]
    public void Missing_files_sheets_and_documents_take_their_error_paths()
    {
        // The open rule creates book.xlsx, missing.xlsx never exists, and the relationship target
        // in broken.docx is not a valid URI.
        var book = Path.Combine(_harness.WorkFolder, "book.xlsx");
        var missing = Path.Combine(_harness.WorkFolder, "missing.xlsx");
        var broken = WriteDocx("broken.docx", "http://[broken");

        var (_, v) = RunJob(_harness, ["p_open_missing", "p_open_error", "p_get_error", "p_xml_ok", "p_xml_error", "p_dup_error", "p_word_error", "p_next_error", "p_refs", "p_broken_ok"], [
            Rule("missing", Open, ("file_path", missing), ("save_success_to", "p_open_missing"), ("save_error_to", "p_open_error")),
            Rule("open", Open, ("file_path", book), ("create_if_not_exists", "true"), ("worksheet", "Data")),
            Rule("get", GetContent, ("file_path", book), ("worksheet", "Nope"), ("address", "A1"), ("save_result_to", "p_value"), ("save_error_to", "p_get_error")),
            Rule("dup", AddWorksheet, ("file_path", book), ("worksheet", "Data"), ("save_error_to", "p_dup_error")),
            Rule("xml", ExcelToXml, ("file_path", book), ("worksheets", "Data;Other"), ("worksheets_separator", ";"), ("save_success_to", "p_xml_ok"), ("save_error_to", "p_xml_error")),
            Rule("word", OpenWord, ("file_path", Path.Combine(_harness.WorkFolder, "missing.docx")), ("save_error_to", "p_word_error")),
            Rule("next", NextParagraph, ("file_path", "missing.docx"), ("save_error_to", "p_next_error")),
            // Targets that are no URI: the package on .NET reads them as given, so the document opens.
            Rule("broken", OpenWord, ("file_path", broken), ("save_external_references_to", "p_refs"), ("save_success_to", "p_broken_ok"))]);

        Assert.Equal("false", v["p_open_missing"], ignoreCase: true);
        // The error names the path that could not be loaded.
        Assert.Contains($"Unable to load the document \"{missing}\"", v["p_open_error"]);
        // Reading a sheet that the workbook lacks fails with this message.
        Assert.Contains("does not contain a worksheet with the name \"Nope\"", v["p_get_error"]);
        // Adding a second sheet named Data fails.
        Assert.Contains("already contains a worksheet named \"Data\"", v["p_dup_error"]);
        // With the separator ;, the list reads as Data and Other. Other does not exist, so the
        // rule fails and names it in brackets.
        Assert.Equal("false", v["p_xml_ok"], ignoreCase: true);
        Assert.Contains("[Other]", v["p_xml_error"]);
        Assert.Contains("Unable to load the document", v["p_word_error"]);
        // NextParagraph on a document that was never opened fails; OpenWord has to load the same
        // path first.
        Assert.Contains("has to be loaded", v["p_next_error"]);
        // The broken document still opens, and its raw target is stored unchanged as the external
        // reference.
        Assert.Equal(("true", "http://[broken"), (v["p_broken_ok"]!.ToLowerInvariant(), v["p_refs"]));
    }

    [Fact]
    public void Merging_over_part_of_a_merged_range_takes_the_error_path()
    {
        var book = Path.Combine(_harness.WorkFolder, "book.xlsx");

        // B1:C1 overlaps the merged range A1:B1 at B1.
        var (_, v) = RunJob(_harness, ["p_merged", "p_merge_error"], [
            Rule("open", Open, ("file_path", book), ("create_if_not_exists", "true"), ("worksheet", "Data")),
            Cell("merge", Merge, book, "A1:B1"),
            Cell("again", Merge, book, "B1:C1", ("save_success_to", "p_merged"), ("save_error_to", "p_merge_error"))]);

        // The second merge fails and reports the overlap.
        Assert.Equal("false", v["p_merged"], ignoreCase: true);
        Assert.Contains("partly merged", v["p_merge_error"]);
    }

    [Fact]
    public void A_paragraph_style_takes_its_numbering_id_and_the_level_its_base_style_sets()
    {
        // Its one paragraph uses a style whose numbering settings are split between the style and
        // its base style.
        var doc = WriteNumberedDocx("numbered.docx");

        var (_, v) = RunJob(_harness, ["p_num_"], [
            Rule("open", OpenWord, ("file_path", doc)),
            Rule("next", NextParagraph, ("file_path", doc), ("save_result_to", "p_num"))]);

        // Derived sets numId 2 itself, so numberingId is 2 and not Base's 1. Only Base sets ilvl,
        // so the level comes from Base: the lvl with ilvl 1.
        var numbering = XElement.Parse(v["p_num_"]!).Element("numbering")!;
        Assert.Equal("2", (string)numbering.Element("numberingId")!);
        Assert.Equal("1", (string?)numbering.Element("level")!.Element("lvl")?.Attribute("ilvl"));
    }

    /// <summary>A .docx (plain OOXML parts) with a paragraph, a bold Heading1, a 1x2 table (its row with row properties) and a paragraph with a hyperlink to <paramref name="link"/>; the same target as an external image (an external reference).</summary>
    private string WriteDocx(string name, string link)
    {
        var path = Path.Combine(_harness.WorkFolder, name);
        // The archive is completed when it is disposed at the end of the method, before the caller
        // opens the file.
        using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
        void Part(string entry, XElement content)
        {
            // In create mode, a ZipArchive allows only one entry to be open at a time, so each
            // entry stream is closed before the next part is added.
            using var stream = zip.CreateEntry(entry).Open();
            content.Save(stream);
        }

        // The package content-types, WordprocessingML, relationships and officeDocument
        // relationship namespaces.
        XNamespace ct = "http://schemas.openxmlformats.org/package/2006/content-types", w = W, rels = Rels, r = "http://schemas.openxmlformats.org/officeDocument/2006/relationships";
        // TargetMode=External is added only for external targets, since XElement ignores null
        // content.
        XElement Relationship(string id, string type, string target, bool external = false) => new(rels + "Relationship", new XAttribute("Id", id), new XAttribute("Type", type),
            new XAttribute("Target", target), external ? new XAttribute("TargetMode", "External") : null);
        XElement Paragraph(params object[] content) => new(w + "p", content);
        // xml:space="preserve" keeps trailing spaces such as the one in "End ", which the asserts
        // compare.
        XElement Run(string text, params object[] properties) => new(w + "r", properties, new XElement(w + "t", new XAttribute(XNamespace.Xml + "space", "preserve"), text));

        // Parts with no override fall back to the rels or xml defaults. The main document and the
        // core properties get their own types.
        Part("[Content_Types].xml", new XElement(ct + "Types",
            new XElement(ct + "Default", new XAttribute("Extension", "rels"), new XAttribute("ContentType", "application/vnd.openxmlformats-package.relationships+xml")),
            new XElement(ct + "Default", new XAttribute("Extension", "xml"), new XAttribute("ContentType", "application/xml")),
            new XElement(ct + "Override", new XAttribute("PartName", "/word/document.xml"), new XAttribute("ContentType", "application/vnd.openxmlformats-officedocument.wordprocessingml.document.main+xml")),
            new XElement(ct + "Override", new XAttribute("PartName", "/docProps/core.xml"), new XAttribute("ContentType", "application/vnd.openxmlformats-package.core-properties+xml"))));
        // Package-level relationships point to the main document and the core properties.
        Part("_rels/.rels", new XElement(rels + "Relationships",
            Relationship("rId1", "http://schemas.openxmlformats.org/officeDocument/2006/relationships/officeDocument", "word/document.xml"),
            Relationship("rId2", "http://schemas.openxmlformats.org/package/2006/relationships/metadata/core-properties", "docProps/core.xml")));
        // Core properties that contain only a title.
        Part("docProps/core.xml", new XElement(XName.Get("coreProperties", "http://schemas.openxmlformats.org/package/2006/metadata/core-properties"),
            new XElement(XName.Get("title", "http://purl.org/dc/elements/1.1/"), "Report")));
        // rId5 is referenced by the hyperlink in the body, while no element references rId6.
        Part("word/_rels/document.xml.rels", new XElement(rels + "Relationships",
            Relationship("rId5", "http://schemas.openxmlformats.org/officeDocument/2006/relationships/hyperlink", link, true),
            Relationship("rId6", "http://schemas.openxmlformats.org/officeDocument/2006/relationships/image", link, true)));
        // In body order, the paragraphs NextParagraph meets are: First paragraph, the bold
        // Heading1 Results, cells A1 and B1 of the one-row table, and the paragraph holding the
        // hyperlink and End.
        Part("word/document.xml", new XElement(w + "document", new XAttribute(XNamespace.Xmlns + "w", W), new XAttribute(XNamespace.Xmlns + "r", r.NamespaceName),
            new XElement(w + "body",
                Paragraph(Run("First paragraph")),
                Paragraph(new XElement(w + "pPr", new XElement(w + "pStyle", new XAttribute(w + "val", "Heading1"))), Run("Results", new XElement(w + "rPr", new XElement(w + "b")))),
                new XElement(w + "tbl", new XElement(w + "tr", new XElement(w + "trPr", new XElement(w + "cantSplit")), new XElement(w + "tc", Paragraph(Run("A1"))), new XElement(w + "tc", Paragraph(Run("B1"))))),
                Paragraph(new XElement(w + "hyperlink", new XAttribute(r + "id", "rId5"), Run("link")), Run("End ")))));
        // The zip is disposed right after this, which completes the file.
        return path;
    }

    /// <summary>A .docx with one paragraph of style Derived, which sets numbering id 2 and is based on style Base, which sets id 1 and level 1; both ids use one list with levels 0 and 1.</summary>
    private string WriteNumberedDocx(string name)
    {
        var path = Path.Combine(_harness.WorkFolder, name);
        // As in WriteDocx, the archive is completed when it is disposed on return.
        using var zip = ZipFile.Open(path, ZipArchiveMode.Create);
        XNamespace ct = "http://schemas.openxmlformats.org/package/2006/content-types", w = W, rels = Rels;
        // Shared prefixes of the WordprocessingML content types and the relationship types.
        const string Types = "application/vnd.openxmlformats-officedocument.wordprocessingml.", RelTypes = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/";
        void Part(string entry, XElement content)
        {
            // Closed before the next entry, since the archive allows only one open entry at a
            // time.
            using var stream = zip.CreateEntry(entry).Open();
            content.Save(stream);
        }
        XElement Relationship(string id, string type, string target) => new(rels + "Relationship", new XAttribute("Id", id), new XAttribute("Type", type), new XAttribute("Target", target));
        XElement Override(string part, string type) => new(ct + "Override", new XAttribute("PartName", part), new XAttribute("ContentType", type));
        // An element whose only content is a w:val attribute.
        XElement Val(string element, object value) => new(w + element, new XAttribute(w + "val", value));
        XElement Style(string id, params object[] content) => new(w + "style", new XAttribute(w + "type", "paragraph"), new XAttribute(w + "styleId", id), content);
        // A list level with the given ilvl and decimal numbering.
        XElement Level(int level) => new(w + "lvl", new XAttribute(w + "ilvl", level), Val("numFmt", "decimal"));
        // Both num ids map to abstract list 0.
        XElement Num(int id) => new(w + "num", new XAttribute(w + "numId", id), Val("abstractNumId", 0));

        Part("[Content_Types].xml", new XElement(ct + "Types",
            new XElement(ct + "Default", new XAttribute("Extension", "rels"), new XAttribute("ContentType", "application/vnd.openxmlformats-package.relationships+xml")),
            new XElement(ct + "Default", new XAttribute("Extension", "xml"), new XAttribute("ContentType", "application/xml")),
            Override("/word/document.xml", Types + "document.main+xml"), Override("/word/styles.xml", Types + "styles+xml"), Override("/word/numbering.xml", Types + "numbering+xml"),
            Override("/docProps/core.xml", "application/vnd.openxmlformats-package.core-properties+xml")));
        Part("_rels/.rels", new XElement(rels + "Relationships", Relationship("rId1", RelTypes + "officeDocument", "word/document.xml"),
            Relationship("rId2", "http://schemas.openxmlformats.org/package/2006/relationships/metadata/core-properties", "docProps/core.xml")));
        Part("docProps/core.xml", new XElement(XName.Get("coreProperties", "http://schemas.openxmlformats.org/package/2006/metadata/core-properties")));
        // The main document's relationships link the styles and numbering parts.
        Part("word/_rels/document.xml.rels", new XElement(rels + "Relationships", Relationship("rId1", RelTypes + "styles", "styles.xml"), Relationship("rId2", RelTypes + "numbering", "numbering.xml")));
        // Base sets level 1 and id 1. Derived is based on Base and sets only id 2.
        Part("word/styles.xml", new XElement(w + "styles", new XAttribute(XNamespace.Xmlns + "w", W),
            Style("Base", new XElement(w + "pPr", new XElement(w + "numPr", Val("ilvl", 1), Val("numId", 1)))),
            Style("Derived", Val("basedOn", "Base"), new XElement(w + "pPr", new XElement(w + "numPr", Val("numId", 2))))));
        // One abstract list with levels 0 and 1, and num ids 1 and 2 that both use it.
        Part("word/numbering.xml", new XElement(w + "numbering", new XAttribute(XNamespace.Xmlns + "w", W),
            new XElement(w + "abstractNum", new XAttribute(w + "abstractNumId", 0), Level(0), Level(1)), Num(1), Num(2)));
        // One paragraph of style Derived with no numPr of its own, so its numbering comes from the
        // style chain.
        Part("word/document.xml", new XElement(w + "document", new XAttribute(XNamespace.Xmlns + "w", W), new XElement(w + "body",
            new XElement(w + "p", new XElement(w + "pPr", Val("pStyle", "Derived")), new XElement(w + "r", new XElement(w + "t", "Item"))))));
        return path;
    }
}
