namespace Zalvavia.Workflow.Extension.NeeS;

/// <summary>
/// Contains action metadata constants.
/// </summary>
public static class MetaDataConstants
{
    // Categories
    public const string CategoryNeeS = "NeeS";
    /// <summary>
    /// Only the category differs between the two TOC checks; both actions still use the NeeS
    /// license key.
    /// </summary>
    public const string CategoryVNeeS = "VNeeS";

    // Subjects
    public const string SubjectTablesOfContents = "Tables of Contents";
}
