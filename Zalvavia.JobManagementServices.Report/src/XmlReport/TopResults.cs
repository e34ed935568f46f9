/*
 * Top-level results of the report: overall color, result text, ok flag and ok color as attributes,
 * followed by one severity element for each entry in Severities.
 */
using System.Collections.Generic;
using System.Xml.Serialization;

namespace Zalvavia.JobManagementServices.Report.Contracts.XmlReport
{
    public class TopResults
    {
        [XmlAttribute("reportcolor_toplevel")]
        public string ReportColorTopLevel { get; set; }

        [XmlAttribute("report_result_text")]
        public string ReportResultText { get; set; }

        [XmlAttribute("report_result_ok")]
        public bool ReportResultOk { get; set; }

        [XmlAttribute("report_result_ok_color")]
        public string ReportResultOkColor { get; set; }

        [XmlElement("severity")]
        public List<XmlReportSeverity> Severities { get; set; } = new List<XmlReportSeverity>();
    }
}
