namespace Zalvavia.PDFiumCore;

/// <summary> The type of a path segment (FPDF_SEGMENT_*). </summary>
public enum PdfPathSegmentType
{
    Unknown = -1,
    LineTo = 0,
    BezierTo = 1,
    MoveTo = 2
}
