/*
 * One severity level as XML attributes. GroupResults finds entries by Level and reads and writes
 * their Count.
 */
using System.Xml.Serialization;

namespace Zalvavia.JobManagementServices.Report.Contracts.XmlReport
{
    public class XmlReportSeverity
    {
        [XmlAttribute("level")]
        public int Level { get; set; }

        [XmlAttribute("i18n")]
        public string I18N { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }

        [XmlAttribute("reportcolor")]
        public string Color { get; set; }

        [XmlAttribute("count")]
        public int Count { get; set; }
    }
}
