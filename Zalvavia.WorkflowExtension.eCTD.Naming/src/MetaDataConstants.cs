/*
 * Category and subject metadata values, eCTD and Naming, for this extension.
 */
namespace Zalvavia.Workflow.Extension.eCTD.Naming
{
    public static class MetaDataConstants
    {
        public const string Category = "eCTD";
        public const string Subject = "Naming";
    }
}
