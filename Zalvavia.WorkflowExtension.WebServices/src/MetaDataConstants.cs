/*
 * Category and subject strings that the action exposes as its metadata.
 */
namespace Zalvavia.Workflow.Extension.WebServices;

public static class MetaDataConstants
{
    public const string Category = "Tools and Utilities";
    public const string SubjectWebServices = "Web Services";
}
