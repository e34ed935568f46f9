/*
 * Count of results at one severity level for one structure path of a job.
 */
namespace Zalvavia.JobManagementServices.API.Client.v5
{
    public class ReportStructureItemResultDto
    {
        public string JobId { get; set; }
        public string StructurePath { get; set; }
        public int SeverityLevel { get; set; }
        public string SeverityName { get; set; }
        public int Count { get; set; }
    }
}
