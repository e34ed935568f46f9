namespace Zalvavia.JobManagementServices.Report.Contracts
{
    /// <summary>
    /// One value of a report attribute of a job; a key with several values is stored as several
    /// entries ordered by Index.
    /// </summary>
    public class ReportAttributeValue
    {
        public string JobId { get; set; }
        public string Key { get; set; }
        public int Index { get; set; }
        public string Value { get; set; }

        public ReportAttributeValue Copy()
        {
            return (ReportAttributeValue) MemberwiseClone();
        }
    }
}
