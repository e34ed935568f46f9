namespace Zalvavia.PDFiumCore;

/// <summary>
/// Represents a path segment containing drawing instructions.
/// </summary>
/// <param name="library">The PDFium library.</param>
/// <param name="handle">The internal segment handle.</param>
public class PdfPathSegment(PdfiumLib library, nint handle)
{
    /// <summary>
    /// Gets the internal handle.
    /// </summary>
    public nint Handle { get; } = handle;

    /// <summary>
    /// Gets the pdfium library.
    /// </summary>
    public PdfiumLib Library { get; } = library;

    /// <summary>
    /// Gets whether the segment closes the sub-path.
    /// </summary>
    /// <returns>Whether the segment is the end of a sub-path.</returns>
    public bool GetClosing()
        => Library.FPDFPathSegment_GetClose(Handle);

    /// <summary>
    /// Gets the target point for the path segment.
    /// </summary>
    /// <param name="x">The X-Coordinate of the target point.</param>
    /// <param name="y">The Y-Coordinate of the target point.</param>
    /// <returns><see langword="true"/>, when the point was successfully
    /// obtained; otherwise, <see langword="false"/>.</returns>
    public bool GetPoint(out float x, out float y)
    {
        // The outs are zeroed before passing by ref, since C# requires them definitely assigned;
        // on failure the caller sees 0, 0 rather than stale values.
        x = default;
        y = default;
        // The native call writes through the refs only on success, so the returned flag, not the
        // coordinates, tells whether the point is valid.
        return Library.FPDFPathSegment_GetPoint(Handle, ref x, ref y);
    }

    /// <summary>
    /// Gets the type of the segment.
    /// </summary>
    /// <returns>The type of the specified segment.</returns>
    public PdfPathSegmentType GetPathSegmentType()
        => Library.FPDFPathSegment_GetType(Handle).ToEnum<PdfPathSegmentType>();
}
