/*
 * Category and subject strings that the STF actions expose as their metadata.
 */
namespace Zalvavia.Workflow.Extension.eCTD.STF;

public static class MetaDataConstants
{
    public const string Category = "eCTD";
    public const string Subject = "STF Analysis";
}
