/*
 * Two shared string constants: category "eCTD" and subject "FDA".
 */
namespace Zalvavia.Workflow.Extension.eCTD.FDA
{
    public static class MetaDataConstants
    {
        public const string Category = "eCTD";
        public const string SubjectFda = "FDA";
    }
}
