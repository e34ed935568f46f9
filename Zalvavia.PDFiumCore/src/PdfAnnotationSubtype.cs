namespace Zalvavia.PDFiumCore;

/// <summary> The subtype of an annotation, with the values of the native FPDF_ANNOT_* constants and the names of the PDF Subtype entries. </summary>
public enum PdfAnnotationSubtype
{
    Unknown = 0,
    Text,
    Link,
    FreeText,
    Line,
    Square,
    Circle,
    Polygon,
    PolyLine,
    Highlight,
    Underline,
    Squiggly,
    StrikeOut,
    Stamp,
    Caret,
    Ink,
    Popup,
    FileAttachment,
    Sound,
    Movie,
    Widget,
    Screen,
    PrinterMark,
    TrapNet,
    Watermark,
    ThreeD,
    RichMedia,
    XfaWidget,
    Redact
}
