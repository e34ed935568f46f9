/*
 * Root of the main XML report: context items, arbitrary panel elements, top results and nested
 * groups. Serialize writes it into an XDocument and then puts an xml-stylesheet instruction in
 * front. The href of that instruction comes from the context item with the main-stylesheet key.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;

namespace Zalvavia.JobManagementServices.Report.Contracts.XmlReport
{
    [XmlRoot("eValidatorReport")]
    public class Report
    {
        /// <summary>
        /// Built once and shared by every instance.
        /// </summary>
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(Report));

        [XmlArray("context")]
        [XmlArrayItem("item")]
        public List<ReportContextItem> Context { get; set; }

        [XmlAnyElement]
        public XElement[] Panels { get; set; }

        [XmlElement("results")]
        public TopResults Results { get; set; }

        [XmlElement("group")]
        public List<ReportGroup> Groups { get; set; }

        public XDocument Serialize()
        {
            var document = new XDocument(new XDeclaration("1.0", "utf-8", "yes"));

            var ns = new XmlSerializerNamespaces();
            // The empty prefix and namespace pair stops the serializer from adding the xsi and xsd
            // declarations to the root.
            ns.Add("", "");
            using (var writer = document.CreateWriter())
            {
                Serializer.Serialize(writer, this, ns);
            }

            // This is added after serialization so that the instruction comes before the root. If
            // no item matches, href is empty. A null Context or an item with a null I18N throws.
            document.AddFirst(new XProcessingInstruction("xml-stylesheet", "type=\"text/xsl\" href=\"" + Context.FirstOrDefault(c => c.I18N.Equals("__I18N_RPT_STYLESHEET_MAIN"))?.Value + "\""));

            return document;
        }
    }
}
