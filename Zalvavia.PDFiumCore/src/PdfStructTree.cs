namespace Zalvavia.PDFiumCore;

/// <summary>
/// Represents the structure tree of a page (FPDF_StructTree_GetForPage); its elements are
/// <see cref="PdfStructElement"/> objects.
/// </summary>
/// <param name="page">The page the tree was loaded for.</param>
/// <param name="handle">The internal handle.</param>
public class PdfStructTree(PdfPage page, nint handle) : IDisposable
{
    public PdfPage Page { get; } = page;

    /// <summary> Gets the native handle; zero once disposed. </summary>
    public nint Handle { get; private set; } = handle;

    public void Dispose()
    {
        if (Handle != nint.Zero)
        {
            Page.Library.FPDF_StructTree_Close(Handle);
            Handle = nint.Zero;
        }
    }
}
