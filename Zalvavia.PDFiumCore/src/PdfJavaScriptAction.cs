namespace Zalvavia.PDFiumCore;

/// <summary> Represents a document-level JavaScript action (an entry of the JavaScript name tree). </summary>
/// <param name="document">The document object.</param>
/// <param name="handle">The internal handle.</param>
public class PdfJavaScriptAction(PdfDocument document, nint handle) : IDisposable
{
    public PdfDocument Document { get; } = document;

    /// <summary> Gets the native handle; zero once disposed. </summary>
    public nint Handle { get; private set; } = handle;

    public void Dispose()
    {
        if (Handle != nint.Zero)
        {
            Document.Library.FPDFDoc_CloseJavaScriptAction(Handle);
            Handle = nint.Zero;
        }
    }
}
