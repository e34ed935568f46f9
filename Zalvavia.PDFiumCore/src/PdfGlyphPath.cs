namespace Zalvavia.PDFiumCore;

/// <summary>
/// Represents the path of a character in a PDF font.
/// </summary>
/// <param name="library">The library instance.</param>
/// <param name="handle">Handle to the text object. Returned by LoadMemFont and LoadCidType.</param>
public class PdfGlyphPath(PdfiumLib library, IntPtr handle)
{
    /// <summary>
    /// Handle to the text object. Returned by LoadMemFont and LoadCidType.
    /// </summary>
    public IntPtr Handle { get; } = handle;

    /// <summary>
    /// The library instance.
    /// </summary>
    public PdfiumLib Library { get; } = library;
    
    /// <summary>
    /// Enumerates all segments in the glyph path.
    /// </summary>
    public IEnumerable<PdfPathSegment> EnumeratePathSegments()
    {
        // The segment count is queried again on every pass, so a change in the count during
        // enumeration changes how far the loop runs.
        for (var i = 0; i < GetPathSegmentCount(); i++)
        {
            var segment = GetPathSegment(i);

            // Segments whose native handle is zero are skipped, so fewer items than the count can
            // be yielded.
            if (segment is not null)
            {
                // The enumeration is lazy, and no native segment is fetched until the caller
                // advances.
                yield return segment;
            }
        }
    }

    /// <summary>
    /// Gets the number of segments in a glyph path.
    /// </summary>
    /// <returns>The number of segments.</returns>
    public int GetPathSegmentCount()
    {
        // The count comes straight from the native call and is not cached.
        return Library.FPDFGlyphPath_CountGlyphSegments(Handle);
    }

    /// <summary>
    /// Gets a segment from a glyph path.
    /// </summary>
    /// <param name="index">The index of segment to get.</param>
    /// <returns>Handle to the given segment. Returned value will be <see langword="null"/>
    /// on failure. The caller doesn't have to call <see cref="PdfPathSegment.Dispose"/>.</returns>
    public PdfPathSegment? GetPathSegment(int index)
    {
       var handle = Library.FPDFGlyphPath_GetGlyphPathSegment(Handle, index);

        // A zero handle from the native lookup, such as for an out-of-range index, becomes null
        // instead of a segment wrapping a zero pointer.
        if (handle != IntPtr.Zero)
        {
            return new(Library, handle);
        }

        return null;
    }
}
