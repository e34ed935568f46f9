namespace Zalvavia.PDFiumCore;

/// <summary> The exception that is thrown when there is a PDF load exception occurs. </summary>
public class PdfLoadException : Exception
{
    /// <summary> The error. </summary>
    public PdfLoadError Error { get; }

    /// <inheritdoc />
    public PdfLoadException(PdfLoadError error) : base(error.GetMessage())
    {
        Error = error;
    }

    /// <inheritdoc />
    public PdfLoadException(uint error) : this(error.ToEnum<PdfLoadError>()) { }
}
