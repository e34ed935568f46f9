/*
 * The changeable fields of a job: texts, an optional assignee id and progress.
 */
namespace Zalvavia.JobManagementServices.API.Client.v5
{
    public class JobUpdateDto
    {
        public string Description { get; set; }
        public string Comment { get; set; }
        public int? AssignedToId { get; set; }
        public JobProgressDto Progress { get; set; }
    }
}
