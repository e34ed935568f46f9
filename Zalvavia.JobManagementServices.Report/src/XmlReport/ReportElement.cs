/*
 * Base for the checks and groups inside a group, carrying the visible and completed flags as
 * attributes.
 */
using System.Xml.Serialization;

namespace Zalvavia.JobManagementServices.Report.Contracts.XmlReport
{
    public abstract class ReportElement
    {
        [XmlAttribute("visible")]
        public bool Visible { get; set; }

        [XmlAttribute("completed")]
        public bool Completed { get; set; }
    }
}
