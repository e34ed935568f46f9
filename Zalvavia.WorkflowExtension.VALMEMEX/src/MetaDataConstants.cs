/*
 * Holds fixed category and subject strings, one general and one FDA.
 */
namespace Zalvavia.Workflow.Extension.VALMEMEX
{
    public static class MetaDataConstants
    {
        public const string Category = "VALMEMEX (eCTD 4.0)";
        public const string SubjectGeneral = "General";
        public const string SubjectFda = "FDA";
    }
}
