/*
 * Job results as severity entries looked up by a string key.
 */
namespace Zalvavia.JobManagementServices.API.Client.v5
{
    public class JobResultsDto
    {
        public System.Collections.Generic.IDictionary<string, ReportSeverityDto> Severities { get; set; }
    }
}
