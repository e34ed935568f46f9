/*
 * Context for a job's report: job and translation identifiers, descriptions, base and report
 * paths, creation time and runtime, profile, user, result colour, severities and attributes.
 */
namespace Zalvavia.JobManagementServices.API.Client.v5
{
    public class ReportContextDto
    {
        public string JobId { get; set; }
        public string TranslationContext { get; set; }
        public int TranslationRevision { get; set; }
        public string Application { get; set; }
        public string Sequence { get; set; }
        public string JobDescription { get; set; }
        public string ReportDescription { get; set; }
        public string BasePath { get; set; }
        public string ReportPath { get; set; }
        /// <summary>
        /// Nullable, so a report context can lack a creation time.
        /// </summary>
        public System.DateTimeOffset? Created { get; set; }
        public int Runtime { get; set; }
        public string Profile { get; set; }
        public int? UserId { get; set; }
        public string ResultOkColor { get; set; }
        public System.Collections.Generic.ICollection<ReportSeverityDto> Severities { get; set; }
        /// <summary>
        /// Each attribute key maps to a collection, so one key can hold several values.
        /// </summary>
        public System.Collections.Generic.IDictionary<string, System.Collections.Generic.ICollection<string>> Attributes { get; set; }
    }
}
