/*
 * Defines two metadata labels: a subject and a category name.
 */
namespace Zalvavia.Workflow.Extension.JobHandling
{
    public static class MetaDataConstants
    {
        public const string SubjectJobControl = "Job Control";
        public const string Category = "Internal";
    }
}
