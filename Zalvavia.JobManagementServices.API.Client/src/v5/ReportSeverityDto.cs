/*
 * One severity level with its name, colour and a count.
 */
namespace Zalvavia.JobManagementServices.API.Client.v5
{
    public class ReportSeverityDto
    {
        public int Level { get; set; }
        public string Name { get; set; }
        public string Color { get; set; }
        public int Count { get; set; }
    }
}
