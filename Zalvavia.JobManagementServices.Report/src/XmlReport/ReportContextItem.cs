/*
 * One context entry: the i18n key and name as attributes, and the value as the element's text.
 */
using System.Xml.Serialization;

namespace Zalvavia.JobManagementServices.Report.Contracts.XmlReport
{
    public class ReportContextItem
    {
        [XmlAttribute("i18n")]
        public string I18N { get; set; }

        [XmlAttribute("name")]
        public string Name { get; set; }
        
        [XmlText]
        public string Value { get; set; }
    }
}
