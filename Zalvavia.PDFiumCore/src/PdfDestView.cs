namespace Zalvavia.PDFiumCore;

/// <summary> The view of a destination, as returned by FPDFDest_GetView. </summary>
public enum PdfDestView
{
    Unknown = 0,
    XYZ,
    Fit,
    FitH,
    FitV,
    FitR,
    FitB,
    FitBH,
    FitBV
}
