namespace Zalvavia.PDFiumCore;

/// <summary>
/// Represents a structure element.
/// </summary>
/// <param name="tree">The parent structure tree of the element.</param>
/// <param name="handle">The internal handle.</param>
/// <param name="parent">The parent structure element.</param>
public class PdfStructElement(PdfStructTree tree, nint handle,
    PdfStructElement? parent)
{
    /// <summary>
    /// Gets the internal document object holding the structure element.
    /// </summary>
    public PdfDocument Document => Page.Document;

    /// <summary>
    /// Gets the internal handle.
    /// </summary>
    public nint Handle { get; private set; } = handle;

    /// <summary>
    /// Gets the pdfium library.
    /// </summary>
    public PdfiumLib Library => Document.Library;

    /// <summary>
    /// Gets the internal page object holding the structure element.
    /// </summary>
    public PdfPage Page => Tree.Page;

    /// <summary>
    /// Gets the parent structure element.
    /// </summary>
    public PdfStructElement? Parent { get; } = parent;

    /// <summary>
    /// Gets the <see cref="PdfStructTree"/> holding the structure element
    /// object.
    /// </summary>
    public PdfStructTree Tree { get; } = tree;

    /// <summary>
    /// Enumerates all attributes contained within the structure element.
    /// </summary>
    /// <returns>The sequence of enumerated items.</returns>
    public IEnumerable<PdfStructAttribute> EnumerateAttributes()
    {
        // GetAttributesCount is called again each iteration; a failed count of 0 yields an empty
        // sequence instead of throwing.
        for (int i = 0; i < GetAttributesCount(); i++)
        {
            // Attributes with a zero native handle are skipped, so the yielded sequence can be
            // shorter than the reported count.
            if (GetAttribute(i) is { } attr)
                yield return attr;
        }
    }

    /// <summary>
    /// Enumerates all elements contained within the structure element.
    /// </summary>
    /// <returns>The sequence of enumerated items.</returns>
    public IEnumerable<PdfStructElement> EnumerateElements()
    {
        // The index advances even when a child is skipped, so a null slot never stalls the loop.
        int index = 0;
        // The child count is queried again on each pass rather than cached, costing one native
        // call per step.
        while (index < GetChildCount())
        {
            // A zero child handle, which can be marked content rather than an element, is dropped
            // together with its whole subtree.
            if (GetChildElement(index) is { } child)
            {
                // Depth-first pre-order: each child is yielded before its descendants. For a child
                // A holding A1 and A2, followed by B, the order is A, A1, A2, B.
                yield return child;

                // Recurse through child elements
                foreach (var el in child.EnumerateElements())
                    yield return el;
            }
            // Recursion depth follows tree depth through nested iterators, so a very deep tree
            // nests one enumerator per level.
            index++;
        }
    }

    /// <summary>
    /// Gets the <c>ActualText</c> of the structure element.
    /// </summary>
    /// <returns>The ActualText of the structure element, if retrieval was
    /// successful; otherwise, <see langword="null"/>.</returns>
    public string? GetActualText()
        => Library.FPDF_StructElement_GetActualText(Handle);

    /// <summary>
    /// Gets the <c>Alt</c> text of the structure element.
    /// </summary>
    /// <returns>The Alt text of the structure element, if retrieval was
    /// successful; otherwise, <see langword="null"/>.</returns>
    public string? GetAltText()
        => Library.FPDF_StructElement_GetAltText(Handle);

    /// <summary>
    /// Gets the number of attributes for a structure element.
    /// </summary>
    /// <returns>The total count of attributes for the structure element, if
    /// retrieval was successful; otherwise, <c>0</c>.</returns>
    public int GetAttributesCount()
        => Library.FPDF_StructElement_GetAttributeCount(Handle);

    /// <summary>
    /// Gets an attribute of the structure element at a given index.
    /// </summary>
    /// <param name="index">The index to retrieve the corresponding attribute.
    /// </param>
    /// <returns>The attribute of the structure element located at the specified
    /// index, if retrieval was successful; otherwise, <see langword="null"/>.
    /// </returns>
    public PdfStructAttribute? GetAttribute(int index)
    {
        // A zero handle means no attribute at that index, out of range included, and maps to null.
        var handle = Library.FPDF_StructElement_GetAttributeAtIndex(Handle, index);
        return handle != nint.Zero ? new(this, handle) : null;
    }

    /// <summary>
    /// Gets the total count of child elements of a structure element.
    /// </summary>
    /// <returns>The total count of child elements, if retrieval was successful;
    /// otherwise, <c>0</c>.</returns>
    public int GetChildCount()
        => Library.FPDF_StructElement_CountChildren(Handle);

    /// <summary>
    /// Gets the child element of a structure element at a given index.
    /// </summary>
    /// <param name="index">The index to retrieve the corresponding child
    /// element.</param>
    /// <returns>The child element of the structure element located at the
    /// specified index, if retrieval was successful; otherwise,
    /// <see langword="null"/>.</returns>
    public PdfStructElement? GetChildElement(int index)
    {
        // Each call makes a new wrapper around the native handle, so two calls for the same index
        // give distinct objects with equal Handle values.
        var handle = Library.FPDF_StructElement_GetChildAtIndex(Handle, index);
        // The child takes this element as Parent and shares its Tree, so Page and Document resolve
        // through the same chain.
        return handle != nint.Zero ? new(Tree, handle, this) : null;
    }

    /// <summary>
    /// Gets the <c>Type</c> attribute of the structure element.
    /// </summary>
    /// <returns>The <c>Type</c> attribute of the structure element, if
    /// retrieval was successful; otherwise, <see langword="null"/>.</returns>
    public string? GetElementObjectType()
        => Library.FPDF_StructElement_GetObjType(Handle);

    /// <summary>
    /// Gets the <c>S</c> attribute of the structure element.
    /// </summary>
    /// <returns>The <c>S</c> attribute of the structure element, if retrieval
    /// was successful; otherwise, <see langword="null"/>.</returns>
    public string? GetElementType()
        => Library.FPDF_StructElement_GetType(Handle);

    /// <summary>
    /// Gets the ID attribute of the structure element.
    /// </summary>
    /// <returns>The ID attribute of the structure element, if retrieval was
    /// successful; otherwise, <see langword="null"/>.</returns>
    public string? GetId()
        => Library.FPDF_StructElement_GetID(Handle);

    /// <summary>
    /// Gets the Lang attribute of the structure element.
    /// </summary>
    /// <returns>The Lang attribute of the structure element, if retrieval was
    /// successful; otherwise, <see langword="null"/>.</returns>
    public string? GetLang()
        => Library.FPDF_StructElement_GetLang(Handle);

    /// <summary>
    /// Gets the marked content ID of the structure element.
    /// </summary>
    /// <returns>The marked content ID of the structure element.</returns>
    public int GetMarkedContentId()
        => Library.FPDF_StructElement_GetMarkedContentID(Handle);

    /// <summary>
    /// Gets the <c>A</c>, <c>C</c>, or <c>P</c> string attribute of the
    /// structure element.
    /// </summary>
    /// <param name="attrName">The element's attribute name.</param>
    /// <returns>The value of an <c>A</c>, <c>C</c>, or <c>P</c> string
    /// attribute of the structure element, if retrieval was successful;
    /// otherwise, <see langword="null"/>.</returns>
    public string? GetStringAttribute(string attrName)
        => Library.FPDF_StructElement_GetStringAttribute(Handle, attrName);

    /// <summary>
    /// Gets the Title attribute of the structure element.
    /// </summary>
    /// <returns>The Title attribute of the structure element, if retrieval was
    /// successful; otherwise, <see langword="null"/>.</returns>
    public string? GetTitle()
        => Library.FPDF_StructElement_GetTitle(Handle);
}
