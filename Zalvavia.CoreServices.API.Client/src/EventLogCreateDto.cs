namespace Zalvavia.CoreServices.API.Client.v8
{
    public class EventLogCreateDto
    {
        public int UserId { get; set; }
        public string EventCode { get; set; }
        public System.Collections.Generic.IDictionary<string, string> Parameters { get; set; }
        public EventSeverityDto Severity { get; set; }
    }
}
