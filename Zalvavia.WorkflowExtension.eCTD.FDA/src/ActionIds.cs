/*
 * Holds the fixed GUID that identifies each workflow extension action. The actions shown return
 * it, as a string, through their Id property, so each value must stay the same and be unique.
 */
namespace Zalvavia.Workflow.Extension.eCTD.FDA
{
    public static class ActionIds
    {
        /// <summary>
        /// BuildCurrentViewAction returns this value's ToString() as its Id.
        /// </summary>
        public static readonly Guid BuildCurrentView = new("{643A2A98-7E36-4EED-9FDB-0B392F1E7840}");
        /// <summary>
        /// CheckApplicationForm_FDA_LocationAction returns this value's ToString() as its Id.
        /// </summary>
        public static readonly Guid CheckApplicationForm_FDA_Location = new("{7C7F2B01-3697-424F-9658-CA6C2BCCA3FB}");
        public static readonly Guid CheckModifiedFilesPrefixForGroupedSubmissions = new("{C34EB6DC-4664-4F8D-9020-DD2898A41FC4}");
        public static readonly Guid CheckModifiedFilesInCrossReference = new("{ED92D5BE-B8CF-483F-8AD1-95AE0D67BD5A}");
        public static readonly Guid CheckParentSequence = new("{6B93E8DB-0455-425F-9EC4-1E86EB09B813}");
        public static readonly Guid ExamineRegulatoryActivity = new("{17B821F1-DF85-441F-A473-DA6AA590DB91}");
        public static readonly Guid ProcessGroupedSubmission = new("{A8AD12F9-F6A5-4B9C-8B41-4C95C8ECC3B5}");
    }
}
