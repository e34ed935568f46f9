namespace Zalvavia.PDFiumCore;

/// <summary>
/// Represents a signature object of the PDF document.
/// </summary>
/// <param name="document">The document object.</param>
/// <param name="handle">The internal object handle.</param>
public class PdfSignature(PdfDocument document, nint handle) : PdfDictionary(document, handle)
{
    /// <summary>
    /// Gets the raw signature contents of the signature object.
    /// </summary>
    /// <returns>The raw signature contents data, if any.</returns>
    public byte[]? GetContents()
        => Library.FPDFSignatureObj_GetContents(Handle);

    /// <summary>
    /// Gets the signatures <c>ByteRange</c> value.
    /// </summary>
    /// <returns>The ByteRange value.</returns>
    /// <remarks>This array describes the byte range digested by the signature.
    /// It is a pair(s) of integers (starting byte offset, length) for the
    /// contents.</remarks>
    public uint[]? GetByteRange()
        => Library.FPDFSignatureObj_GetByteRange(Handle);

    /// <summary>
    /// Gets the signatures <c>Cert</c> value.
    /// </summary>
    /// <returns>The raw signature certificates data, if any.</returns>
    public byte[]? GetCert()
        => Library.FPDFSignatureObj_GetCert(Handle);

    /// <summary>
    /// Gets the <c>SubFilter</c> value.
    /// </summary>
    /// <returns>The <c>SubFilter</c> value.</returns>
    /// <remarks>
    /// This value describes the encoding of the signature when the contents are
    /// retrieved via <see cref="GetContents"/>.
    /// </remarks>
    public string? GetSubFilter()
        => Library.FPDFSignatureObj_GetSubFilter(Handle);

    /// <summary>
    /// Gets the <c>Reason</c> value.
    /// </summary>
    /// <returns>
    /// The reason for document signing, if provided by the signer; otherwise,
    /// <see langword="null"/>.
    /// </returns>
    public string? GetReason()
        => Library.FPDFSignatureObj_GetReason(Handle);

    /// <summary>
    /// Gets the signing time.
    /// </summary>
    /// <returns>The signing time, if provided by the signer; otherwise,
    /// <see langword="null"/>.</returns>
    public string? GetTime()
        => Library.FPDFSignatureObj_GetTime(Handle);

    /// <summary>
    /// Gets the <c>DocMDP</c> permission.
    /// </summary>
    /// <remarks>
    /// <para>
    /// <c>FPDF_DOCMDP</c> defines the signature permission, mapping to the
    /// native <c>P</c> value.
    /// </para>
    /// </remarks>
    public PdfDocMdp GetDocMDPPermission()
        => Library.FPDFSignatureObj_GetDocMDPPermission(Handle).ToEnum<PdfDocMdp>();
}
