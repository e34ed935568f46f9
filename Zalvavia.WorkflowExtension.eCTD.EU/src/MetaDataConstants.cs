namespace Zalvavia.Workflow.Extension.eCTD.EU;

/// <summary>
/// Contains metadata constants.
/// </summary>
public static class MetaDataConstants
{
    /// <summary>
    /// Category and subject values reported by every action in this extension.
    /// </summary>
    public const string Category = "eCTD";
    public const string SubjectEu = "EU";
}
