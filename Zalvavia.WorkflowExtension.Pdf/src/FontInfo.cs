namespace Zalvavia.Workflow.Extension.Pdf;

/// <summary>
/// A font found in a page's resources. Page is zero-based and is the page the font was first
/// found on; it is not part of the text form, so one font used on many pages reads the same.
/// </summary>
public class FontInfo
{
    private static readonly HashSet<string> _standardFonts = new(StringComparer.InvariantCultureIgnoreCase)
    {
        "Times-Roman", "Times-Bold", "Times-Italic", "Times-BoldItalic",
        "Helvetica", "Helvetica-Bold", "Helvetica-Oblique", "Helvetica-BoldOblique",
        "Courier", "Courier-Bold", "Courier-Oblique", "Courier-BoldOblique",
        "Symbol", "ZapfDingbats",
    };

    public string Name { get; set; } = string.Empty;
    public FontType FontType { get; set; }
    public int Page { get; set; }
    public bool IsSubset { get; set; }
    public bool IsEmbedded { get; set; }

    /// <summary>
    /// One of the 14 standard PDF fonts, which every viewer provides.
    /// </summary>
    public bool IsStandard => _standardFonts.Contains(Name);

    public override string ToString() => $"{Name},{FontType}{(IsSubset ? ",Subset" : string.Empty)}{(IsEmbedded ? ",Embedded" : string.Empty)}";
}
