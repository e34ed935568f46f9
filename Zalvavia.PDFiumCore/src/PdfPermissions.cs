namespace Zalvavia.PDFiumCore;

/// <summary> The user access permissions of a document (the <c>P</c> entry of the encryption dictionary). </summary>
[Flags]
public enum PdfPermissions : uint
{
    Print = 1 << 2,
    Modify = 1 << 3,
    Extract = 1 << 4,
    Comment = 1 << 5,
    FillForms = 1 << 8,
    TextAccess = 1 << 9,
    Assemble = 1 << 10,
    PrintHighRes = 1 << 11,
    /// <summary> Revisions 1 and 2 of the security handler know only bits 3 to 6. </summary>
    PermitRev1 = Print | Modify | Extract | Comment,
    PermitRev2 = PermitRev1,
    PermitRev3 = PermitRev2 | FillForms | TextAccess | Assemble | PrintHighRes
}
