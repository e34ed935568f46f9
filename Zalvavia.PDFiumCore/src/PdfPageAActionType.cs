namespace Zalvavia.PDFiumCore;

/// <summary> The page additional-action events (FPDFPAGE_AACTION_*). </summary>
public enum PdfPageAActionType
{
    Open = 0,
    Close = 1
}
