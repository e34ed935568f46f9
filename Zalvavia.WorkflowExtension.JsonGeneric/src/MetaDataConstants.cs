/*
 * Holds the category and subject strings that the escape action also returns literally.
 */
namespace Zalvavia.Workflow.Extension.JsonGeneric;

public static class MetaDataConstants
{
    public const string Category = "JSON";
    public const string Subject = "General";
}
