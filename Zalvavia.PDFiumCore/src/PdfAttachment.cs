/*
 * Wraps a native attachment handle; it reads the attachment's name, subtype and contents and
 * writes new contents, one native call each, and SetFile also passes the owning document's handle.
 */
namespace Zalvavia.PDFiumCore;

public class PdfAttachment : PdfDictionary
{
    public PdfAttachment(PdfDocument document, nint handle)
        : base(document, handle)
    {
    }

    public bool GetFile(out byte[] contents)
    {
        return Library.FPDFAttachment_GetFile(Handle, out contents);
    }

    public string GetFileName()
    {
        return Library.FPDFAttachment_GetName(Handle);
    }

    public string GetSubtype()
    {
        return Library.FPDFAttachment_GetSubtype(Handle);
    }

    public bool SetFile(byte[] contents)
    {
        return Library.FPDFAttachment_SetFile(Handle, Document.Handle, contents);
    }
}
