namespace Zalvavia.PDFiumCore;

/// <summary> The type of a PDF object (FPDF_OBJECT_*). </summary>
public enum PdfObjectType
{
    Unknown = 0,
    Boolean = 1,
    Number = 2,
    String = 3,
    Name = 4,
    Array = 5,
    Dictionary = 6,
    Stream = 7,
    Null = 8,
    Reference = 9
}
