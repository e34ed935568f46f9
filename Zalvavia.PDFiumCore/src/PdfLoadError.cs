namespace Zalvavia.PDFiumCore;

/// <summary> The load error codes (FPDF_ERR_*). </summary>
public enum PdfLoadError
{
    Success = 0,
    Unknown = 1,
    File = 2,
    Format = 3,
    Password = 4,
    Security = 5,
    Page = 6,
    XfaLoad = 7,
    XfaLayout = 8
}
