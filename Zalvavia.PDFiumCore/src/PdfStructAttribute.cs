namespace Zalvavia.PDFiumCore;

/// <summary>
/// Represents an attribute in a collection attribute objects.
/// </summary>
/// <param name="element">The parent element object.</param>
/// <param name="handle">The internal handle.</param>
public class PdfStructAttribute(PdfStructElement element, nint handle)
{
    /// <summary>
    /// Gets the internal document object holding the attribute.
    /// </summary>
    public PdfDocument Document => Page.Document;

    /// <summary>
    /// Gets the parent structure element for the attribute.
    /// </summary>
    public PdfStructElement Element { get; } = element;

    /// <summary>
    /// Gets the internal handle.
    /// </summary>
    public nint Handle { get; private set; } = handle;

    /// <summary>
    /// Gets the pdfium library.
    /// </summary>
    public PdfiumLib Library => Document.Library;

    /// <summary>
    /// Gets the internal page object holding the attribute's parent structure
    /// element.
    /// </summary>
    /// <seealso cref="Element"/>
    public PdfPage Page => Tree.Page;

    /// <summary>
    /// Gets the internal structure tree holding the attribute's parent structure
    /// element.
    /// </summary>
    /// <seealso cref="Element"/>
    public PdfStructTree Tree => Element.Tree;

    /// <summary>
    /// Gets the number of attribute values in a structure element attributes
    /// object.
    /// </summary>
    /// <returns>The number of element value objects in the attributes object,
    /// on success or 0 on failure.</returns>
    public int GetValueCount()
        => Library.FPDF_StructElement_Attr_GetCount(Handle);

    /// <summary>
    /// Gets a attribute value at the given index of a structure element
    /// attributes object.
    /// </summary>
    /// <param name="index">The parameter identifies the index of the value name
    /// whose objct to retrieve.</param>
    /// <returns>The value object from the attribute object; otherwise,
    /// <see langword="null"/>.</returns>
    public PdfStructAttributeValue? GetValueByIndex(int index)
        => GetValueByName(GetValueName(index) ?? string.Empty);

    /// <summary>
    /// Gets the value for given key object of a structure element attributes.
    /// </summary>
    /// <param name="name">The parameter identifies the key whose value object
    /// to retrieve. Content of value can be converted by subsequent calls to the
    /// V_Get* family of APIs.</param>
    /// <returns>The value object for the given name in a structure element
    /// attribute dictionary object; otherwise, <see langword="null"/>.</returns>
    public PdfStructAttributeValue? GetValueByName(string name)
    {
        // The name goes to the native lookup as given; an empty or unknown key yields a zero
        // handle and so null.
        var handle = Library.FPDF_StructElement_Attr_GetValue(Handle, name);
        // The value keeps the name it was looked up by, because the native value handle has no way
        // to report its own key.
        return handle != nint.Zero ? new(this, name, handle) : null;
    }

    /// <summary>
    /// Gets the name of a attribute in a structure element attributes.
    /// </summary>
    /// <param name="index">The parameter identifies the index of the attribute
    /// name to retrieve.</param>
    /// <returns>The tag name in a structure element attribute dictionary object,
    /// on success; otherwise, <see langword="null"/>.</returns>
    public string? GetValueName(int index)
    {
        // A failed name lookup returns null here, which GetValueByIndex turns into an empty-name
        // lookup that also comes back null.
        if (!Library.FPDF_StructElement_Attr_GetName(Handle, index, out var str))
            return null;
        return str;
    }

    /// <summary>
    /// Enumerates all attribute values contained within the collection.
    /// </summary>
    /// <returns>The sequence of enumerated items.</returns>
    public IEnumerable<PdfStructAttributeValue> EnumerateValues()
    {
        // The count is re-read on every pass, so each iteration makes a native call; the loop ends
        // at once when the count is 0 on failure.
        for (int i = 0; i < GetValueCount(); i++)
        {
            // Indices whose name or value cannot be resolved are skipped silently, so fewer values
            // may be yielded than GetValueCount reports.
            if (GetValueByIndex(i) is { } value)
                yield return value;
        }
    }
}
