/*
 * A scheduled job search result that adds a start time, last execution data and untyped
 * configuration data to ScheduledJobDto.
 */
namespace Zalvavia.JobManagementServices.API.Client.v5
{
    public class ScheduledJobSearchResultDto : ScheduledJobDto
    {
        public System.DateTimeOffset StartTime { get; set; }
        public System.DateTimeOffset? LastExecutionTime { get; set; }
        public bool IsLastExecution { get; set; }
        public object ConfigurationData { get; set; }
    }
}
