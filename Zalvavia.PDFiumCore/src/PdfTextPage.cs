using static Zalvavia.PDFiumCore.PdfiumLib.Native;

namespace Zalvavia.PDFiumCore;

/// <summary> Represents the text of a loaded page. </summary>
public class PdfTextPage(PdfPage page, nint handle) : IDisposable
{
    public PdfPage Page { get; } = page;

    /// <summary> Gets the native text page handle; zero once disposed. </summary>
    public nint Handle { get; private set; } = handle;

    public PdfiumLib Library => Page.Library;

    /// <summary> Gets the text of a text object of the page. </summary>
    public string GetObjectText(PdfPageObject pageObject) => Library.FPDFTextObj_GetText(pageObject.Handle, Handle);

    /// <summary> Gets <paramref name="count"/> characters from character <paramref name="index"/> on. </summary>
    public string GetText(int index, int count) => Library.FPDFText_GetText(Handle, index, count);

    /// <summary> Gets the rectangles that the characters from <paramref name="index"/> on cover, one per line run. </summary>
    public IEnumerable<FS_RECTF> GetRects(int index, int count)
    {
        var rects = Library.FPDFText_CountRects(Handle, index, count);
        for (var i = 0; i < rects; i++)
        {
            if (Library.FPDFText_GetRect(Handle, i, out var left, out var top, out var right, out var bottom))
                yield return new FS_RECTF((float)left, (float)bottom, (float)right, (float)top);
        }
    }

    /// <summary> Starts a case-insensitive search for <paramref name="text"/> from the start of the page; <see langword="null"/> on failure. </summary>
    public PdfTextSearch? NewSearch(string text)
    {
        var search = Library.FPDFText_FindStart(Handle, text, 0, 0);
        return search != nint.Zero ? new PdfTextSearch(this, search) : null;
    }

    /// <summary>
    /// Gets the text within the rectangle whose top-left corner is (<paramref name="left"/>,
    /// <paramref name="top"/>) in page coordinates; a rectangle without width or height stands for
    /// the whole page.
    /// </summary>
    public string GetVisibleText(double left, double top, double width, double height)
    {
        if (width <= 0 || height <= 0)
        {
            // A page without text gives an empty string: pdfium writes nothing for a count of 0.
            var count = Library.FPDFText_CountChars(Handle);
            return count > 0 ? Library.FPDFText_GetText(Handle, 0, count) : string.Empty;
        }

        return Library.FPDFText_GetBoundedText(Handle, left, top, left + width, top - height);
    }

    public void Dispose()
    {
        if (Handle != nint.Zero)
        {
            Library.FPDFText_ClosePage(Handle);
            Handle = nint.Zero;
        }
    }
}
