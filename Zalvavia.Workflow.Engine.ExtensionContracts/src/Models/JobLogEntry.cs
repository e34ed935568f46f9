/*
 * Job message for a log line: it adds the activity, the text, a link and an error to the timestamp
 * inherited from JobMessage.
 */
namespace Zalvavia.Workflow.Engine.ExtensionContracts.v1.Models
{
    public class JobLogEntry : JobMessage
    {
        public LogInfoType InfoType { get; set; }
        public string ActivityId { get; set; }
        public string ActivityCatalog { get; set; }
        public string ActivityType { get; set; }
        public string Message { get; set; }
        public string Link { get; set; }
        public string Error { get; set; }
    }
}
