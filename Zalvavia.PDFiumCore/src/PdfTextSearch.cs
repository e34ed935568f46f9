namespace Zalvavia.PDFiumCore;

/// <summary> Represents a running text search on a text page (FPDFText_FindStart). </summary>
/// <param name="textPage">The text page searched.</param>
/// <param name="handle">The internal search handle.</param>
public class PdfTextSearch(PdfTextPage textPage, nint handle) : IDisposable
{
    public PdfTextPage TextPage { get; } = textPage;

    /// <summary> Gets the native handle; zero once disposed. </summary>
    public nint Handle { get; private set; } = handle;

    public PdfiumLib Library => TextPage.Library;

    /// <summary> Moves to the next match; <see langword="false"/> when there is none. </summary>
    public bool FindNext() => Library.FPDFText_FindNext(Handle);

    /// <summary> Gets the character index of the current match. </summary>
    public int GetResultIndex() => Library.FPDFText_GetSchResultIndex(Handle);

    /// <summary> Gets the number of characters of the current match. </summary>
    public int GetResultCount() => Library.FPDFText_GetSchCount(Handle);

    public void Dispose()
    {
        if (Handle != nint.Zero)
        {
            Library.FPDFText_FindClose(Handle);
            Handle = nint.Zero;
        }
    }
}
