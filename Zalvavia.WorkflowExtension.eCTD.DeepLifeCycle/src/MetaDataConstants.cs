/*
 * Supplies the category and subject strings for this life-cycle check.
 */
namespace Zalvavia.Workflow.Extension.eCTD.DeepLifeCycle
{
    public static class MetaDataConstants
    {
        public const string Category = "eCTD";
        public const string Subject = "Life Cycle";
    }
}
