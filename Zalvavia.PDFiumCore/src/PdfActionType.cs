namespace Zalvavia.PDFiumCore;

/// <summary> The type of an action, as returned by FPDFAction_GetType. </summary>
public enum PdfActionType
{
    Unsupported = 0,
    Goto = 1,
    RemoteGoto = 2,
    Uri = 3,
    Launch = 4,
    EmbeddedGoto = 5
}
