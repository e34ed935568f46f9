/*
 * Extension methods that turn contract data objects into engine reporting types; ReportingAdapter
 * uses them before forwarding findings and severities.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

using Zalvavia.JobManagementServices.Report.Contracts;

namespace Zalvavia.Workflow.Engine.Extensions.v1
{
    public static class Assembler
    {
        /// <summary>
        /// Only ItemId, ItemType and SubjectCode are copied into a new ReportFinding.
        /// </summary>
        public static ReportFinding ToReportFinding(this FindingDto dto)
            => new ReportFinding()
            {
                ItemId = dto.ItemId,
                ItemType = dto.ItemType,
                SubjectCode = dto.SubjectCode
            };

        /// <summary>
        /// Builds a new engine Severity each call; Counter is set after construction because the
        /// constructor takes only level, I18N, name and color.
        /// </summary>
        public static Reporting.Severity ToSeverity(this ISeverity severity)
            => new Reporting.Severity(severity.Level, severity.I18N, severity.Name, severity.Color)
            {
                Counter = severity.Counter
            };
    }
}
