/*
 * Request fields for application setup: a path or description, a sequence and a report path.
 */
namespace Zalvavia.Workflow.Engine.API.v1.Models
{
    public class SetupApplicationRequest
    {
        public string PathOrDescription { get; set; }
        public string Sequence { get; set; }
        public string ReportPath { get; set; }
    }
}
