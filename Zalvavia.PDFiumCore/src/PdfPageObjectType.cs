namespace Zalvavia.PDFiumCore;

/// <summary> The type of a page object (FPDF_PAGEOBJ_*). </summary>
public enum PdfPageObjectType
{
    Unknown = 0,
    Text = 1,
    Path = 2,
    Image = 3,
    Shading = 4,
    Form = 5
}
