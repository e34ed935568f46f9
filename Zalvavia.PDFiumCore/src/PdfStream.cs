namespace Zalvavia.PDFiumCore;

/// <summary>
/// Represents a stream object. A stream consists of a dictionary that describes
/// a sequence of bytes. Streams shall always be indirect objects.
/// </summary>
/// <param name="document">The document object.</param>
/// <param name="handle">The internal object handle.</param>
public class PdfStream(PdfDocument document, nint handle) : PdfObject(document, handle)
{
    /// <summary>
    /// Gets a dictionary object associated with the stream.
    /// </summary>
    /// <returns>The dictionary of the stream object, whose values shall be used
    /// to find the filter parameters.</returns>
    public PdfDictionary? GetDictionary()
    {
        // A zero pointer means the stream has no dictionary; it maps to null instead of wrapping
        // an invalid handle.
        var dictPtr = Library.FPDFStream_GetDict(Handle);
        // The dictionary wrapper shares this stream's Document, so it stays tied to the same
        // document as the stream.
        return dictPtr != nint.Zero ? new(Document, dictPtr) : null;
    }
}
