/*
 * Carries one job as read from the client's JSON answers, for example from Jobs_GetJobAsync,
 * Jobs_PatchJobAsync or JobTemplates_CreateJobFromTemplateAsync.
 */
namespace Zalvavia.JobManagementServices.API.Client.v5
{
    public class JobDto
    {
        public string Id { get; set; }
        public int CreatorId { get; set; }
        public string StartedBy { get; set; }
        public int? AssignedToId { get; set; }
        public string AssignedTo { get; set; }
        public string JobTypeId { get; set; }
        public System.DateTimeOffset Created { get; set; }
        public System.DateTimeOffset? Started { get; set; }
        public System.DateTimeOffset? Completed { get; set; }
        public JobStatusDto Status { get; set; }
        public string ParentId { get; set; }
        public string Comment { get; set; }
        public string Description { get; set; }
        public string ResultsString { get; set; }
        public JobProgressDto Progress { get; set; }
        public string TemplateName { get; set; }
        public string RunnerId { get; set; }
        /// <summary>
        /// Holds the structured results as a JobResultsDto, the same type that
        /// Findings_GetJobResultsAsync returns.
        /// </summary>
        public JobResultsDto Results { get; set; }
        /// <summary>
        /// Has the same shape as the answer of Jobs_GetJobAttributesAsync: each attribute name maps
        /// to a collection of values.
        /// </summary>
        public System.Collections.Generic.IDictionary<string, System.Collections.Generic.ICollection<string>> Attributes { get; set; }
    }
}
