using static Zalvavia.PDFiumCore.PdfiumLib.Native;

namespace Zalvavia.PDFiumCore;

/// <summary>
/// Represents a loaded page. Seen as a <see cref="PdfDictionary"/> it is the page dictionary;
/// <see cref="Handle"/> is the page handle the page calls take.
/// </summary>
public class PdfPage : PdfDictionary, IDisposable
{
    /// <summary> Gets the native page handle; zero once disposed. </summary>
    public new nint Handle { get; private set; }

    /// <summary> Gets the zero-based index of the page in its document. </summary>
    public int Index { get; }

    public PdfPage(PdfDocument document, nint handle, int index)
        : base(document, document.Library.FPDFPage_GetDict(handle))
    {
        Handle = handle;
        Index = index;
    }

    /// <summary> Gets the page width in points (CropBox within MediaBox), without the page rotation. </summary>
    public float GetWidth(int digits = -1, MidpointRounding mode = MidpointRounding.ToEven)
        => Round(Library.GetPageWidth(this), digits, mode);

    /// <summary> Gets the page height in points (CropBox within MediaBox), without the page rotation. </summary>
    public float GetHeight(int digits = -1, MidpointRounding mode = MidpointRounding.ToEven)
        => Round(Library.GetPageHeight(this), digits, mode);

    /// <summary> Gets the page width as displayed, that is with the page rotation applied. </summary>
    public float GetScaledWidth(int digits = -1, MidpointRounding mode = MidpointRounding.ToEven)
        => Round(Library.GetPageScaledWidth(this), digits, mode);

    /// <summary> Gets the page height as displayed, that is with the page rotation applied. </summary>
    public float GetScaledHeight(int digits = -1, MidpointRounding mode = MidpointRounding.ToEven)
        => Round(Library.GetPageScaledHeight(this), digits, mode);

    /// <summary> A negative number of digits leaves the value unrounded. </summary>
    private static float Round(float value, int digits, MidpointRounding mode)
        => digits < 0 ? value : MathF.Round(value, digits, mode);

    public PdfRotation GetRotation() => Library.FPDFPage_GetRotation(Handle).ToEnum<PdfRotation>();

    /// <summary> Gets the bounding box of the page content, or <see langword="null"/> when the engine cannot tell. </summary>
    public FS_RECTF? GetBoundingBox() => Library.FPDF_GetPageBoundingBox(Handle);

    /// <summary> Counts the resources of type <paramref name="objType"/> (e.g. "XObject") that the page uses but cannot resolve. </summary>
    public int GetUnresolvedResourceCount(string objType) => Library.FPDFPage_GetUnresolvedResourceCount(Handle, objType);

    /// <summary> Enumerates the annotations of the page; each must be disposed. </summary>
    public IEnumerable<PdfAnnotation> EnumerateAnnotations()
    {
        for (var i = 0; i < Library.FPDFPage_GetAnnotCount(Handle); i++)
        {
            var annotation = Library.FPDFPage_GetAnnot(Handle, i);
            if (annotation != nint.Zero)
                yield return new PdfAnnotation(this, annotation);
        }
    }

    public bool RemoveAnnotation(int index) => Library.FPDFPage_RemoveAnnot(Handle, index);

    public IEnumerable<PdfLink> EnumerateLinks()
    {
        var position = 0;
        while (Library.FPDFLink_Enumerate(Handle, ref position, out var link))
            yield return new PdfLink(this, link);
    }

    /// <summary> Enumerates the top-level objects of the page content. </summary>
    public IEnumerable<PdfPageObject> EnumerateObjects()
    {
        for (var i = 0; i < Library.FPDFPage_CountObjects(Handle); i++)
        {
            var pageObject = Library.FPDFPage_GetObject(Handle, i);
            if (pageObject != nint.Zero)
                yield return new PdfPageObject(Library, pageObject, this);
        }
    }

    /// <summary> Writes changes made to the page objects back into the page content. </summary>
    public bool GenerateContent() => Library.FPDFPage_GenerateContent(Handle);

    /// <summary> Loads the text of the page; <see langword="null"/> when it cannot be loaded. </summary>
    public PdfTextPage? LoadTextPage()
    {
        var textPage = Library.FPDFText_LoadPage(Handle);
        return textPage != nint.Zero ? new PdfTextPage(this, textPage) : null;
    }

    public void Dispose()
    {
        if (Handle != nint.Zero)
        {
            Library.FPDF_ClosePage(Handle);
            Handle = nint.Zero;
        }
    }
}
