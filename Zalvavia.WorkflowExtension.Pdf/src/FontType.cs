namespace Zalvavia.Workflow.Extension.Pdf;

/// <summary>
/// The /Subtype of a font dictionary; Unknown for any other value.
/// </summary>
public enum FontType
{
    Unknown,
    Type0,
    Type1,
    MMType1,
    Type3,
    TrueType,
    CIDFontType0,
    CIDFontType2,
}
