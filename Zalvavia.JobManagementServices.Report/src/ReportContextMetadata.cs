/*
 * Extends ReportContext with a public list of report structures.
 */
using System.Collections.Generic;

namespace Zalvavia.JobManagementServices.Report.Contracts
{
    public class ReportContextMetadata : ReportContext
    {
        public List<ReportStructure> Structure;
    }
}
