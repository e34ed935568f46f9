/*
 * Body for POST log: the message text plus the IsError flag forwarded with it.
 */
namespace Zalvavia.Workflow.Engine.API.v1.Models
{
    public class LogRequest
    {
        public string Text { get; set; }

        public bool IsError { get; set; }
    }
}
