namespace Zalvavia.PDFiumCore;

/// <summary> The categories of a resource dictionary; the names are the dictionary's keys. </summary>
[Flags]
public enum PdfResourceType
{
    ExtGState = 1 << 0,
    ColorSpace = 1 << 1,
    Pattern = 1 << 2,
    Shading = 1 << 3,
    XObject = 1 << 4,
    Font = 1 << 5,
    ProcSet = 1 << 6,
    Properties = 1 << 7
}
