/*
 * One audit-trail entry as returned by AuditTrail_GetAuditTrailAsync: the job, event, action,
 * acting user (UserId may be absent) and time.
 */
namespace Zalvavia.JobManagementServices.API.Client.v5
{
    public class JobHistoryEntryDto
    {
        public string JobId { get; set; }
        public string EventCode { get; set; }
        public string Action { get; set; }
        public string User { get; set; }
        public int? UserId { get; set; }
        public System.DateTimeOffset DateTime { get; set; }
        public string Details { get; set; }
    }
}
