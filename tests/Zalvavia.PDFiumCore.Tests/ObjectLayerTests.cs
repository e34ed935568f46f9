/*
 * Tests the PdfiumLib bindings and the PdfDocument object layer against PDFs that the tests build
 * by hand. One library instance is loaded lazily from the runtimes folder for the process
 * architecture, initialised once and shared by every test. Each test instance owns a fresh
 * temporary directory, which Dispose deletes with all files written there. MakePdf writes a small
 * document with a correct cross-reference table. The tests load it from a file, a stream or
 * memory, read and edit its dictionaries, and save and reload it to check that the edits persist.
 */
using System.Runtime.InteropServices;
using System.Text;
using Xunit;
using Zalvavia.PDFiumCore;
using Zalvavia.Workflow.Engine.Testing;

namespace Zalvavia.PDFiumCore.Tests;

// Runs PdfiumLib over the pdfiumex stand-in (stubs/pdfiumex) that the build puts beside the tests.
public class ObjectLayerTests : IDisposable
{
    static readonly Lazy<PdfiumLib> Shared = new(() =>
    {
        // The identifier is "linux-" plus the lowercased architecture, e.g. X64 gives "linux-x64",
        // so the path names a Linux build of the library.
        var rid = "linux-" + RuntimeInformation.ProcessArchitecture.ToString().ToLowerInvariant();
        var lib = PdfiumLib.Load(Path.Combine(AppContext.BaseDirectory, "runtimes", rid, "native", "libpdfiumex.so"));
        // FPDF_InitLibrary runs here once, before any document is loaded, because every test
        // reaches the library through Lib and Lazy runs this factory a single time.
        lib.FPDF_InitLibrary();
        return lib;
    });
    static PdfiumLib Lib => Shared.Value;

    /// <summary>
    /// A directory per test instance keeps the fixed names made.pdf and saved.pdf from colliding
    /// between tests.
    /// </summary>
    readonly string _dir = Directory.CreateTempSubdirectory("pdfiumex").FullName;

    public void Dispose() => Directory.Delete(_dir, true);

    // One page with a link to a URI, content that draws an XObject its resources lack, one bookmark
    // to a named destination, an attached file and an Info dictionary; with a user password, encrypted
    // (its dictionary only: strings and streams stay plain). The page's resources and objects from 11 on
    // may be given.
    string MakePdf(string? userPassword = null, string resources = "<< >>", params string[] more)
    {
        // The dictionary is appended after any extra objects, so the 11 passed here matches its
        // object number only when no extra objects are given. Without a password, both strings are
        // empty and the trailer gets no extra entry.
        var (encrypt, dictionary) = userPassword != null ? StandardSecurity.Encrypt(11, -4, userPassword) : ("", "");
        string[] objects =
        [
            "<< /Type /Catalog /Pages 2 0 R /Outlines 5 0 R /Names << /Dests << /Names [(chap1) [3 0 R /XYZ 0 792 0]] >> /EmbeddedFiles << /Names [(a.txt) 9 0 R] >> >> >>",
            "<< /Type /Pages /Kids [3 0 R] /Count 1 >>",
            $"<< /Type /Page /Parent 2 0 R /MediaBox [0 0 612 792] /Resources {resources} /Contents 4 0 R /Annots [7 0 R] >>",
            "<< /Length 13 >>\nstream\nq /Im9 Do Q\n\nendstream",
            "<< /Type /Outlines /First 6 0 R /Last 6 0 R /Count 1 >>",
            "<< /Title (Chapter 1) /Parent 5 0 R /Dest (chap1) >>",
            "<< /Type /Annot /Subtype /Link /Rect [10 10 100 50] /A << /S /URI /URI (https://example.org/) >> >>",
            "<< /Title (Hand made) /Author (Tester) >>",
            "<< /Type /Filespec /F (a.txt) /UF (a.txt) /EF << /F 10 0 R >> >>",
            "<< /Type /EmbeddedFile /Length 5 >>\nstream\nhello\nendstream",
        ];
        // Object numbers are position plus one, so extra objects are numbered 11, 12 and so on, in
        // the order given.
        objects = [.. objects, .. more];
        if (userPassword != null)
            objects = [.. objects, dictionary];
        // Offsets are counted in characters, and they equal byte offsets because the file is
        // written as Latin1, one byte per character.
        var pdf = new StringBuilder("%PDF-1.7\n");
        var offsets = new List<int>();
        for (var i = 0; i < objects.Length; i++)
        {
            offsets.Add(pdf.Length);
            pdf.Append($"{i + 1} 0 obj\n{objects[i]}\nendobj\n");
        }
        var xref = pdf.Length;
        // The table has one entry more than there are objects. Entry 0 heads the free list, and
        // each object then gets an in-use entry with a 10-digit offset, every entry 20 bytes long.
        pdf.Append($"xref\n0 {objects.Length + 1}\n0000000000 65535 f \n");
        foreach (var offset in offsets)
            pdf.Append($"{offset:D10} 00000 n \n");
        // startxref holds the offset recorded just before "xref" was appended.
        pdf.Append($"trailer\n<< /Size {objects.Length + 1} /Root 1 0 R /Info 8 0 R {encrypt} >>\nstartxref\n{xref}\n%%EOF\n");
        var path = Path.Combine(_dir, "made.pdf");
        File.WriteAllText(path, pdf.ToString(), Encoding.Latin1);
        return path;
    }

    [Fact]
    public void PdfiumLib_BindsEveryNameOfTheStandIn()
    {
        // A non-zero instance shows that the library loaded and its entry points were bound.
        Assert.NotEqual(nint.Zero, Lib.Instance);
    }

    [Fact]
    public void ObjectLayer_ReadsCatalogInfoPageAndTheStockHandlesAsObjects()
    {
        using var doc = PdfDocument.Load(Lib, MakePdf());

        Assert.Equal("Catalog", doc.GetCatalog()!.GetNameValue("Type"));
        Assert.Equal("Hand made", doc.GetInfo()!.GetStringValue("Title"));
        var pageDict = Assert.Single(doc.EnumeratePageDictionaries());
        Assert.Equal(792f, pageDict.GetArrayValue("MediaBox")!.GetFloatAt(3));

        using var page = doc.LoadPage(0)!;
        // The loaded page and the enumerated page dictionary share one handle, so a page can be
        // used as a PdfObject.
        Assert.Equal(pageDict.Handle, ((PdfObject)page).Handle);
        // The content draws /Im9, but the default resources "<< >>" have no XObject entry, so one
        // reference stays unresolved.
        Assert.Equal(1, page.GetUnresolvedResourceCount("XObject"));
        using var annotation = Assert.Single(page.EnumerateAnnotations());
        Assert.Equal("Link", annotation.GetNameValue("Subtype"));
        // A dictionary from the object layer serves as a link, and the other way round.
        var link = new PdfLink(page, ((PdfObject)annotation).Handle);
        Assert.Equal("https://example.org/", link.GetAction().GetUriPath());
        Assert.Equal(link.Handle, Assert.Single(page.EnumerateLinks()).Handle);
        Assert.Equal(PdfActionType.Uri, link.GetAction().GetActionType());

        var bookmark = Assert.Single(doc.EnumerateBookmarks());
        Assert.Equal("Chapter 1", bookmark.GetTitle());
        Assert.Equal("chap1", bookmark.GetDestName());
        // The named destination chap1 resolves through the catalog's Dests tree to object 3, the
        // only page, at index 0.
        Assert.Equal(0, bookmark.GetDest().GetPageIndex());
        Assert.Equal("Chapter 1", bookmark.GetStringValue("Title"));

        var attachment = Assert.Single(doc.EnumerateAttachments());
        Assert.Equal("a.txt", attachment.GetStringValue("UF"));
        // EF's F entry is an indirect reference, and 10 is the number of the embedded file stream
        // in MakePdf's list.
        Assert.Equal(10, attachment.GetDictionaryValue("EF")!.GetValue("F")!.GetObjNum());
    }

    [Fact]
    public void SetNumber_StoresAnIntegerExactly()
    {
        using var doc = PdfDocument.Load(Lib, MakePdf());
        var mediaBox = Assert.Single(doc.EnumeratePageDictionaries()).GetArrayValue("MediaBox")!;

        // 16777217 is 2^24 + 1, the first integer a 32-bit float cannot hold, so reading it back
        // unchanged shows that it was stored exactly.
        Assert.True(mediaBox.SetNumber(2, 16777217));
        Assert.Equal(16777217, mediaBox.GetIntegerAt(2));
    }

    [Fact]
    public void EnumerateResources_GivesAFontSharedByTwoFormsOnce()
    {
        const string form = "<< /Type /XObject /Subtype /Form /BBox [0 0 10 10] /Resources << /Font << /F1 13 0 R >> >> /Length 0 >>\nstream\n\nendstream";
        // Objects 11 and 12 are identical forms that both map F1 to object 13. The page-level
        // enumeration yields that font once, as the pair ("F1", 13).
        using var doc = PdfDocument.Load(Lib, MakePdf(null, "<< /XObject << /Fm1 11 0 R /Fm2 12 0 R >> >>",
            form, form, "<< /Type /Font /Subtype /Type1 /BaseFont /Helvetica >>"));

        var font = Assert.Single(Assert.Single(doc.EnumeratePageDictionaries()).EnumerateResources(PdfResourceType.Font));
        Assert.Equal(("F1", 13), (font.key, font.resource.GetObjNum()));
    }

    [Fact]
    public void GetText_OfAPageWithoutTextIsEmpty()
    {
        using var doc = PdfDocument.Load(Lib, MakePdf());
        using var page = doc.LoadPage(0)!;
        using var text = page.LoadTextPage()!;

        // Asking for five characters from a page without text gives an empty string, not an error.
        Assert.Equal(string.Empty, text.GetText(0, 5));
    }

    [Fact]
    public void SetMetaText_IsSavedAndReadBackAfterReload()
    {
        var saved = Path.Combine(_dir, "saved.pdf");
        using (var doc = PdfDocument.Load(Lib, MakePdf()))
        {
            Assert.True(doc.SetMetaText("Subject", "Dossier \u00e9 7"));
            Assert.True(doc.Save(saved, PdfSaveFlags.NoIncremental));
        }

        using var again = PdfDocument.Load(Lib, saved);
        Assert.Equal("Dossier \u00e9 7", again.GetInfo()!.GetStringValue("Subject"));
        Assert.Equal("Hand made", again.GetInfo()!.GetStringValue("Title"));
    }

    [Fact]
    public void Save_KeepsStockEditsBesideObjectLayerEdits()
    {
        var saved = Path.Combine(_dir, "saved.pdf");
        using (var doc = PdfDocument.Load(Lib, MakePdf()))
        {
            // Removing the annotation and the attachment uses the stock calls, while the Info and
            // catalog edits go through the object layer. A non-incremental save must write both
            // kinds of change.
            using (var page = doc.LoadPage(0)!)
                Assert.True(page.RemoveAnnotation(0));
            Assert.True(doc.DeleteAttachment(0));
            Assert.True(doc.GetInfo()!.DeleteValue("Author"));
            Assert.True(doc.GetCatalog()!.SetNameValue("PageMode", "UseOutlines"));
            Assert.True(doc.Save(saved, PdfSaveFlags.NoIncremental));
        }

        using var again = PdfDocument.Load(Lib, saved);
        Assert.False(again.GetInfo()!.HasKey("Author"));
        Assert.Equal("UseOutlines", again.GetCatalog()!.GetNameValue("PageMode"));
        Assert.Equal(0, again.GetAttachmentCount());
        using var reloaded = again.LoadPage(0)!;
        Assert.Empty(reloaded.EnumerateAnnotations());
    }

    [Fact]
    public void Load_ReportsPdfiumsErrorForMissingDamagedAndPasswordProtectedFiles()
    {
        // Without the password the document still loads, but it reports encryption and a failed
        // password. With "secret" it opens normally.
        var closed = MakePdf("secret");
        using (var locked = PdfDocument.Load(Lib, closed))
            Assert.True(locked.IsEncrypted() && locked.PasswordFailed());
        using (var opened = PdfDocument.Load(Lib, closed, "secret"))
            Assert.False(opened.PasswordFailed());

        // TryLoad returns false and passes on pdfium's error: a missing file gives File, and text
        // without a PDF header gives Format.
        Assert.False(PdfDocument.TryLoad(Lib, Path.Combine(_dir, "none.pdf"), null, out _, out var missing));
        Assert.Equal(PdfLoadError.File, missing);

        var junk = Path.Combine(_dir, "junk.pdf");
        File.WriteAllText(junk, "not a pdf at all");
        Assert.False(PdfDocument.TryLoad(Lib, junk, null, out _, out var damaged));
        Assert.Equal(PdfLoadError.Format, damaged);
    }

    [Fact]
    public void CheckPdfHeader_LeavesTheStreamOpenForTheLoadThatFollows()
    {
        using var stream = File.OpenRead(MakePdf());
        Assert.True(PdfiumLib.CheckPdfHeader(stream));

        // CheckPdfHeader has left the stream open, so LoadDocument reads the same stream. The
        // returned hStream is freed only after the using block has disposed the document.
        var handle = Lib.LoadDocument(stream, null, out var error, out var hStream);
        using (var doc = PdfDocument.CheckLoadDocument(Lib, handle, error)!)
            Assert.Equal("Hand made", doc.GetInfo()!.GetStringValue("Title"));
        hStream!.Value.Free();
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void LoadMemDocument_ReadsTheDocumentAfterACompactingCollection(bool sixtyFour)
    {
        // The page's padding puts the attached file, read only when asked for, far from what the
        // load reads.
        var data = File.ReadAllBytes(MakePdf(null, $"<< /Pad ({new string('x', 20_000)}) >>"));
        // Both memory-load entry points run over the same bytes.
        var handle = sixtyFour ? Lib.FPDF_LoadMemDocument64(data, null, out var error) : Lib.FPDF_LoadMemDocument(data, null, out error);
        using var doc = PdfDocument.CheckLoadDocument(Lib, handle, error)!;

        // A compacting collection moves what is not pinned, and the allocations after it reuse the
        // memory it left.
        GC.Collect(2, GCCollectionMode.Forced, true, true);
        for (var i = 0; i < 1024; i++)
            GC.KeepAlive(new byte[64 * 1024]);

        // The attachment's stream is first read here, after the collection, so this passes only if
        // the document still reads the data that was given to the load.
        var attachment = Assert.Single(doc.EnumerateAttachments());
        Assert.True(attachment.GetFile(out var contents));
        Assert.Equal("hello", Encoding.ASCII.GetString(contents));
    }
}
