namespace Zalvavia.PDFiumCore;

/// <summary> The flags of the save calls (fpdf_save.h). </summary>
[Flags]
public enum PdfSaveFlags
{
    None = 0,
    Incremental = 1 << 0,
    NoIncremental = 1 << 1,
    RemoveSecurity = 1 << 2,
    SubsetNewFonts = 1 << 3,
    /// <summary> pdfiumex only: objects that nothing refers to are left out of the saved file. </summary>
    FPDF_SAVE_FLAG_REMOVE_UNREFERENCED = 1 << 4
}
