namespace Zalvavia.PDFiumCore;

/// <summary> The DocMDP permission of a signature (the <c>P</c> value); 0 when there is none. </summary>
public enum PdfDocMdp
{
    None = 0,
    NoChanges = 1,
    FillAndSign = 2,
    AnnotateFillAndSign = 3
}
