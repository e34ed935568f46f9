/*
 * A report group with names, an id, severity results and a mixed list of child checks and groups,
 * so groups can nest.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Zalvavia.JobManagementServices.Report.Contracts.XmlReport
{
    public class ReportGroup : ReportElement
    {
        [XmlAttribute("show_in_summary")]
        public bool ShowInSummary { get; set; }

        [XmlElement("local_name")]
        public string LocalName { get; set; }

        [XmlElement("name")]
        public string Name { get; set; }
        [XmlElement("id")]
        public string Id { get; set; }

        [XmlElement("results")]
        public GroupResults Results { get; set; } = new GroupResults();

        /// <summary>
        /// The runtime type picks the element name, check or group, and list order is kept. Any
        /// other subclass of ReportElement cannot be serialized.
        /// </summary>
        [XmlElement("check", typeof(ReportCheck))]
        [XmlElement("group", typeof(ReportGroup))]
        public List<ReportElement> Elements { get; set; } = new List<ReportElement>();
    }
}
