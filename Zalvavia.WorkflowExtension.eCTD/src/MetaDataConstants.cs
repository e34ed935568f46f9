/*
 * Category and subject labels that the actions return from their Category and Subject properties.
 */
namespace Zalvavia.Workflow.Extension.eCTD;

public static class MetaDataConstants
{
    public const string Category = "eCTD";

    public const string SubjectFileReference = "File Reference";

    public const string SubjectSequenceFolder = "Sequence Folder";

    public const string SubjectApplicationFolder = "Application Folder";
}
