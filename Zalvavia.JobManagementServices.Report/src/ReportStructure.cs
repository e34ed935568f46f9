using System.Collections.Generic;
using System.Linq;

namespace Zalvavia.JobManagementServices.Report.Contracts
{
    /// <summary>
    /// One check or group node of a job report, with its findings and completion state.
    /// </summary>
    public class ReportStructure
    {
        public string JobId { get; set; }
        public long Id { get; set; }
        /// <summary>
        /// Type (e.g. check or group)
        /// <see cref="StructureType"/>
        /// </summary>
        public StructureType Type { get; set; } 

        /// <summary>
        /// If the object id structure hierarchical, the id of parent object goes here
        /// </summary>
        public string ParentId { get; set; }

        /// <summary>
        /// There can be multiple entries of check with id "GS_LENGAREA" or "CODELIST"
        /// To distinguish betweens them are sent in order they appear in report
        /// </summary>
        public int Index { get; set; }

        /// <summary>
        /// Item id of the check/group in the OM used for identification of the translated strings.
        /// </summary>
        public string OriginalItemId { get; set; }
        public string ItemId { get; set; }

        /// <summary>
        /// Mostly provides the <see cref="OriginalItemId"/>.
        /// However in some cases where we have multiple structures for one item we need to preserve the itemId 
        /// so we provide our custom string here but translate against the subId.
        /// After the translation we put back the oringinalItemId.
        /// </summary>
        public string LocalizationItemId => string.IsNullOrEmpty(OriginalItemId) ? ItemId : OriginalItemId;
        public string ItemName { get; set; }
        public List<ReportFinding> Findings { get; set; } = new List<ReportFinding>();

        /// <summary>
        /// If the findings are aggregated this is the count of all findings of a check without aggregation. 
        /// If there are no aggregation this is the same as <see cref="Findings"/>.Count 
        /// </summary>
        public int FindingCount
        {
            // Derived on every read, so a finding with Count 3 plus one with Count 1 gives 4; the
            // empty setter only lets serializers assign the property.
            get => Findings.Sum(f => f.Count);
            set { }
        }

        public int Severity { get; set; }

        /// <summary>
        /// result severity
        /// </summary>
        public int ResultSeverity
        {
            get
            {
                if (FindingCount <= 0)
                {
                    // With no findings, a completed check reports 0 and an unfinished one reports
                    // -1.
                    return Completed ? 0 : -1;
                }
                return Severity;
            }
        }

        public bool Completed { get; set; }
        public bool ShowInSummary { get; set; }

        public ReportStructure Copy()
        {
            // MemberwiseClone shares the Findings list, so it is replaced by copies of each
            // finding below.
            var reportStructure = (ReportStructure) MemberwiseClone();
            reportStructure.Findings = Findings.ConvertAll(f => f.Copy());
            return reportStructure;
        }
    }
}
