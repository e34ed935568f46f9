namespace Zalvavia.Workflow.Extension.Pdf;

/// <summary>
/// Compares fonts by their text form (name, type, subset, embedded), ignoring the page.
/// </summary>
public class FontInfoComparer : IEqualityComparer<FontInfo?>
{
    public static readonly FontInfoComparer Default = new();

    public bool Equals(FontInfo? x, FontInfo? y) => x?.ToString() == y?.ToString();

    public int GetHashCode(FontInfo? obj) => obj?.ToString().GetHashCode() ?? 0;
}
