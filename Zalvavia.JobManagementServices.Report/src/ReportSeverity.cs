/*
 * Holds one severity level of a job's report with its name, color and count; Copy returns a
 * member-wise clone.
 */
namespace Zalvavia.JobManagementServices.Report.Contracts
{
    public class ReportSeverity
    {
        public string JobId { get; set; }

        /// <summary>
        /// Level of the severity.
        /// </summary>
        public int Level { get; set; }
        public string Name { get; set; }
        public string Color { get; set; }
        public int Count { get; set; }
        public ReportSeverity Copy()
        {
            return (ReportSeverity) MemberwiseClone();
        }
    }
}
