namespace Zalvavia.PDFiumCore;

/// <summary> The rotation of a page in quarter turns clockwise, as FPDFPage_GetRotation returns it. </summary>
public enum PdfRotation
{
    None = 0,
    Right = 1,
    Inverted = 2,
    Left = 3
}
