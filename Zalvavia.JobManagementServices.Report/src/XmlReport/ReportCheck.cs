/*
 * Describes one check with its help texts, result and findings. Serialize writes the check alone
 * into an empty XDocument and returns that document's root element.
 */
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Zalvavia.JobManagementServices.Report.Contracts.XmlReport
{
    [XmlRoot("check")]
    public class ReportCheck : ReportElement
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(ReportCheck));

        [XmlAttribute("ok_text")]
        public string OkText { get; set; }

        [XmlElement("description")]
        public string Description { get; set; }

        [XmlElement("id")]
        public string Id { get; set; }

        [XmlElement("help")]
        public string Help { get; set; }

        [XmlElement("help_more")]
        public string HelpMore { get; set; }

        [XmlElement("help_references")]
        public string HelpReferences { get; set; }

        [XmlElement("result")]
        public CheckResult Result { get; set; } = new CheckResult();

        [XmlElement("findings")]
        public ReportFindings Findings { get; set; } = new ReportFindings();

        /// <summary>
        /// No namespace set is passed, unlike in the report-level serializers, so the root gets the
        /// serializer's default xsi and xsd declarations.
        /// </summary>
        public XElement Serialize()
        {
            var document = new XDocument();

            using (var writer = document.CreateWriter())
            {
                Serializer.Serialize(writer, this);
            }

            return document.Root;
        }
    }
}
