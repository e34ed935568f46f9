namespace Zalvavia.JobManagementServices.Report.Contracts
{
    /// <summary>
    /// One finding under a report structure node, linked through ReportStructureIdFk; Count lets
    /// one entry stand for several aggregated occurrences.
    /// </summary>
    public class ReportFinding
    {
        public long ReportStructureIdFk { get; set; }
        public long Id { get; set; }

        /// <summary>
        /// If a subheading is availible the localized string with a special prefix is placed here.
        /// </summary>
        public string Subject { get; set; }

        /// <summary>
        /// The localized text of the subheading.
        /// </summary>
        public string LocalizedSubject { get; set; }

        /// <summary>
        /// The localized prefix of the subheading.
        /// </summary>
        public string SubjectCode { get; set; }

        /// <summary>
        /// An identifier for the source of a finding or a hierarchical path expression pointing to a node (object/function/match/key/field/member/...)in the OM for better identification of a finding.
        /// </summary>
        public string ItemType { get; set; }

        /// <summary>
        /// An identifier for the source of a finding or a hierarchical path expression pointing to a node (object/function/match/key/field/member/...)in the OM for better identification of a finding.
        /// The provided value must be unique inside a report. Clarification: the combined unique identifier for key finding.ItemId, finding.ItemType, check.Id, fundal.Id.
        /// The id mostly will contain a unique object identifier (GID) if possible and a hierarchical path expression pointing to a node (object/function/match/field,key/..)in the OM.
        /// "GID.path.to.node...". The path components should be formatted like csv format. Values can be enclosed with '"' single '"' must be replaced with two '""'.
        /// </summary>
        public string ItemId { get; set; }

        /// <summary>
        /// The localized or already resolved detail response of the check.
        /// </summary>
        public string Detail { get; set; }

        /// <summary>
        /// The count of occurence of the finding.
        /// </summary>
        public int Count { get; set; }

        /// <summary>
        /// Shallow copy; every property is a string or value type, so the copy shares no mutable
        /// state with the original.
        /// </summary>
        public ReportFinding Copy()
        {
            return (ReportFinding) MemberwiseClone();
        }
    }
}
