/*
 * Holds one category and five subject labels; the shown actions return matching literals, so
 * editing these values leaves those actions unchanged.
 */
namespace Zalvavia.Workflow.Extension.General
{
    public static class MetaDataConstants
    {
        public const string Category = "General";
        public const string SubjectFilesAndFolders = "Files and folders";
        public const string SubjectInformation = "Information";
        public const string SubjectSymbolicLinks = "Symbolic Links";
        public const string SubjectText = "Text";
        public const string SubjectVariable = "Variable";
    }
}
