/*
 * Category and subject metadata shared by the extension's actions.
 */
namespace Zalvavia.Workflow.Extension.eCTD.Proofreader
{
    public static class MetaDataConstants
    {
        public const string Category = "eCTD";
        public const string Subject = "Corrective Actions";
    }
}
