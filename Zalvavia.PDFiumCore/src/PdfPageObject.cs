using static Zalvavia.PDFiumCore.PdfiumLib.Native;

namespace Zalvavia.PDFiumCore;

/// <summary>
/// Represents a page object (text, path, image, shading or form). An object of a page belongs to
/// the page; one that is on no page is destroyed when disposed.
/// </summary>
/// <param name="library">The PDFium library.</param>
/// <param name="handle">The internal object handle.</param>
/// <param name="page">The page holding the object, if any.</param>
public class PdfPageObject(PdfiumLib library, nint handle, PdfPage? page = null) : IDisposable
{
    public nint Handle { get; private set; } = handle;

    public PdfiumLib Library { get; } = library;

    public PdfPage? Page { get; } = page;

    public PdfPageObjectType GetPageObjectType() => Library.FPDFPageObj_GetType(Handle).ToEnum<PdfPageObjectType>();

    /// <summary> Gets the bounding box of the object in page coordinates, or <see langword="null"/> on failure. </summary>
    public FS_RECTF? GetBounds()
    {
        float left = 0, bottom = 0, right = 0, top = 0;
        return Library.FPDFPageObj_GetBounds(Handle, ref left, ref bottom, ref right, ref top)
            ? new FS_RECTF(left, bottom, right, top)
            : null;
    }

    public FS_MATRIX? GetMatrix() => Library.FPDFPageObj_GetMatrix(Handle, out var matrix) ? matrix : null;

    public PdfColor? GetFillColor()
        => Library.FPDFPageObj_GetFillColor(Handle, out var r, out var g, out var b, out var a) ? new PdfColor(r, g, b, a) : null;

    public bool SetFillColor(PdfColor color) => Library.FPDFPageObj_SetFillColor(Handle, color.R, color.G, color.B, color.A);

    /// <summary> Gets the font size of a text object, without the object's matrix. </summary>
    public bool GetFontSize(out float size) => Library.FPDFTextObj_GetFontSize(Handle, out size);

    public void Dispose()
    {
        if (Page is null && Handle != nint.Zero)
            Library.FPDFPageObj_Destroy(Handle);
        Handle = nint.Zero;
    }
}
