/*
 * Wraps a PDF destination array, with an optional name, and reads its view mode, target page and
 * in-page location.
 */
using System;

namespace Zalvavia.PDFiumCore;

public class PdfDest(PdfDocument document, IntPtr handle, string? name = null) : PdfArray(document, handle)
{
    /// <summary>
    /// An empty name is stored as null, so callers test only for null.
    /// </summary>
    public string? Name { get; } = !string.IsNullOrEmpty(name) ? name : null;

    public PdfDestView GetView(out float[] parms) => Library.FPDFDest_GetView(Handle, out parms).ToEnum<PdfDestView>();

    public int GetPageIndex() => Library.FPDFDest_GetDestPageIndex(Document.Handle, Handle);

    public bool GetLocationInPage(out float? x, out float? y, out float? zoom) => Library.FPDFDest_GetLocationInPage(Handle, out x, out y, out zoom);

    /// <summary>
    /// True only when the location query succeeds and gives a zoom above zero; a zoom of 0 returns
    /// false.
    /// </summary>
    public bool HasLocationZoom(out float? zoom) => GetLocationInPage(out _, out _, out zoom) && (zoom.HasValue && zoom.Value > 0);
}
