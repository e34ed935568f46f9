namespace Zalvavia.Workflow.Extension.Utilities;

/// <summary>
/// MetaData related constants.
/// </summary>
public static class MetaDataConstants
{
    /// <summary>
    /// Category
    /// </summary>
    public const string Category = "Tools and Utilities";

    /// <summary>
    /// Subject
    /// </summary>
    public const string SubjectChecksums = "Checksums";

    /// <summary>
    /// Subject
    /// </summary>
    public const string SubjectCompressAndExtract = "Compress and Extract";

    /// <summary>
    /// Subject
    /// </summary>
    public const string SubjectConcurrency = "Concurrency";

    /// <summary>
    /// Subject
    /// </summary>
    public const string SubjectInternalTests = "Internal Tests";

    /// <summary>
    /// Subject
    /// </summary>
    public const string SubjectProfileConfig = "Profile Config";
}
