using static Zalvavia.PDFiumCore.PdfiumLib.Native;

namespace Zalvavia.PDFiumCore;

/// <summary>
/// Represents an annotation of a loaded page. Seen as a <see cref="PdfDictionary"/> it is the
/// annotation dictionary; <see cref="Handle"/> is the annotation handle the annotation calls take.
/// </summary>
public class PdfAnnotation : PdfDictionary, IDisposable
{
    /// <summary> Gets the native annotation handle; zero once disposed. </summary>
    public new nint Handle { get; private set; }

    public PdfPage Page { get; }

    public PdfAnnotation(PdfPage page, nint handle)
        : base(page.Document, page.Library.FPDFAnnot_GetDict(handle))
    {
        Page = page;
        Handle = handle;
    }

    public PdfAnnotationSubtype GetSubtype() => Library.FPDFAnnot_GetSubtype(Handle).ToEnum<PdfAnnotationSubtype>();

    public bool GetRect(out FS_RECTF rect) => Library.FPDFAnnot_GetRect(Handle, out rect);

    public void Dispose()
    {
        if (Handle != nint.Zero)
        {
            Library.FPDFPage_CloseAnnot(Handle);
            Handle = nint.Zero;
        }
    }
}
