/*
 * A column header: the i18n key as an attribute and the display text as element text.
 */
using System.Xml.Serialization;

namespace Zalvavia.JobManagementServices.Report.Contracts.XmlSubReport
{
    public class SubReportColumn
    {
        [XmlAttribute("i18n")]
        public string I18N { get; set; }

        [XmlText]
        public string Value { get; set; }
    }
}
