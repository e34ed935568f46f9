namespace Zalvavia.PDFiumCore;

/// <summary> The document additional-action events (FPDFDOC_AACTION_*). </summary>
public enum PdfDocAActionType
{
    BeforeClose = 0x10,
    BeforeSave = 0x11,
    AfterSave = 0x12,
    BeforePrint = 0x13,
    AfterPrint = 0x14
}
