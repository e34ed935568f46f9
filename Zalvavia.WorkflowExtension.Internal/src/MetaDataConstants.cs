/*
 * Supplies the category and subject labels that actions report about themselves, such as
 * WhoCalledMeAction through its Category and Subject properties.
 */
namespace Zalvavia.Workflow.Extension.Internal
{
    public static class MetaDataConstants
    {
        #region Categories

        /// <summary>
        /// Returned as the Category of WhoCalledMeAction.
        /// </summary>
        public const string Category = "Internal";

        #endregion

        #region Subjects

        public const string SubjectAlternateNtfsDataStreams = "Alternate NTFS Data Streams";
        /// <summary>
        /// Returned as the Subject of WhoCalledMeAction.
        /// </summary>
        public const string SubjectFlowControl = "Flow Control";
        public const string SubjectJobControl = "Job Control";
        public const string SubjectLicensing = "Licensing";
        public const string SubjectLogOutput = "Log Output";
        public const string SubjectProfileVerification = "Profile Verification";
        public const string SubjectReporting = "Reporting";
        public const string SubjectVersioning = "Versioning";
        public const string SubjectWorkflowEngine = "Workflow Engine";

        #endregion
    }
}
