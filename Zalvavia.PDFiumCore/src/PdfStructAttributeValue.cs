namespace Zalvavia.PDFiumCore;

/// <summary>
/// Represents a value in a collection attribute objects.
/// </summary>
/// <param name="attribute">The attribute to hold the value.</param>
/// <param name="name">The name of the attribute.</param>
/// <param name="handle">The internal handle.</param>
public class PdfStructAttributeValue(PdfStructAttribute attribute, string name, nint handle)
{
    /// <summary>
    /// Gets the attribute object holding the value object.
    /// </summary>
    public PdfStructAttribute Attribute { get; } = attribute;

    /// <summary>
    /// Gets the internal document object holding the attribute value.
    /// </summary>
    public PdfDocument Document => Page.Document;

    /// <summary>
    /// Gets the parent structure element for the attribute value.
    /// </summary>
    public PdfStructElement Element => Attribute.Element;

    /// <summary>
    /// Gets the internal handle.
    /// </summary>
    public nint Handle { get; } = handle;

    /// <summary>
    /// Gets the pdfium library.
    /// </summary>
    public PdfiumLib Library => Document.Library;

    /// <summary>
    /// Gets the name of the attribute.
    /// </summary>
    public string Name { get; } = name;

    /// <summary>
    /// Gets the internal page object holding the attribute value's parent
    /// structure element.
    /// </summary>
    /// <seealso cref="Element"/>
    public PdfPage Page => Tree.Page;

    /// <summary>
    /// Gets the internal structure tree holding the attribute value's parent
    /// structure element.
    /// </summary>
    /// <seealso cref="Element"/>
    public PdfStructTree Tree => Element.Tree;

    /// <summary>
    /// Gets the type associated with a structure element attribute value
    /// object.
    /// </summary>
    /// <returns>The type value of the structure element attribute value, on
    /// success; otherwise, <see cref="PdfObjectType.Unknown"/>.</returns>
    public PdfObjectType GetAttributeType()
        => Library.FPDF_StructElement_Attr_GetType(Handle).ToEnum<PdfObjectType>();

    /// <summary>
    /// Gets a bool value associated with a structure element attribute value
    /// object.
    /// </summary>
    /// <param name="value">The bool value of the structure element attribute
    /// value, if available.</param>
    /// <returns><see langword="true"/>, on success (or if the requested type
    /// was the value type); otherwise, <see langword="false"/>.</returns>
    public bool GetBooleanValue(out bool value)
        => Library.FPDF_StructElement_Attr_GetBooleanValue(Handle, out value);

    /// <summary>
    /// Gets a float value associated with a structure element attribute value
    /// object.
    /// </summary>
    /// <param name="value">The float value of the structure element attribute
    /// value, if available.</param>
    /// <returns><see langword="true"/>, on success (or if the requested type
    /// was the value type); otherwise, <see langword="false"/>.</returns>
    public bool GetFloatValue(out float value)
        => Library.FPDF_StructElement_Attr_GetNumberValue(Handle, out value);

    /// <summary>
    /// Gets a string value associated with a structure element attribute value
    /// object.
    /// </summary>
    /// <param name="value">The string value of the structure element attribute
    /// value, if available.</param>
    /// <returns><see langword="true"/>, on success (or if the requested type
    /// was the value type); otherwise, <see langword="false"/>.</returns>
    public bool GetStringValue(out string value)
        => Library.FPDF_StructElement_Attr_GetStringValue(Handle, out value);

    /// <summary>
    /// Gets a blob value associated with a structure element attribute value
    /// object.
    /// </summary>
    /// <param name="value">The blob value of the structure element attribute
    /// value, if available.</param>
    /// <returns><see langword="true"/>, on success (or if the requested type
    /// was the value type); otherwise, <see langword="false"/>.</returns>
    public bool GetBlobValue(out string value)
        => Library.FPDF_StructElement_Attr_GetBlobValue(Handle, out value);
}
