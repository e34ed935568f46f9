/*
 * Auxiliary report with its own root, a title, a filtered copy of the main report's context, and
 * its subjects. The list-taking constructor keeps only the listed context keys and derives the
 * stylesheet name from the main one. The copy constructor duplicates the context items, while
 * Title and Subjects start fresh. Serialize puts the stylesheet instruction before the root.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using Zalvavia.JobManagementServices.Report.Contracts.XmlReport;

namespace Zalvavia.JobManagementServices.Report.Contracts.XmlSubReport
{
    [XmlRoot("auxrpt")]
    public class SubReport
    {
        private static readonly XmlSerializer Serializer = new XmlSerializer(typeof(SubReport));

        /// <summary>
        /// XmlSerializer needs this parameterless constructor.
        /// </summary>
        public SubReport()
        {
        }
        
        public SubReport(List<ReportContextItem> contextItems)
        {
            var attributesForSubReport = new List<string>
            {
                "__I18N_RPT_DATETIME_UTC",
                "__I18N_RPT_DATETIME",
                "__I18N_RPT_LINK_URL_CUT_OFF",
                "__I18N_RPT_APPLICATION",
                "__I18N_RPT_APP_PATH",
                "__I18N_RPT_SEQUENCE",
                "__I18N_RPT_PROFILE",
                "__I18N_RPT_PROFILE_PATH",
                "__I18N_RPT_PROFILESTATUS",
                "__I18N_RPT_COPYRIGHT",
                "__I18N_RPT_BRANDINGTEXT",
                "__I18N_RPT_LICENSETEXT",
                "__I18N_RPT_USERNAME",
                "__I18N_RPT_ADDITIONAL_INFORMATION",
                "__I18N_RPT_DETAILS",
                "__I18N_RPT_LOGO_BASE64"
            };
            // The items keep their order in contextItems, and duplicates are kept.
            Context = contextItems.Where(item => attributesForSubReport.Contains(item.I18N)).ToList();

            // For example, "report.xslt" becomes "report_SubReport.xslt"; every ".xslt" in the
            // name is replaced. Stylesheet stays null when no item matches. A matched item with a
            // null Value throws.
            Stylesheet = contextItems.FirstOrDefault(c => c.I18N.Equals("__I18N_RPT_STYLESHEET_MAIN"))?.Value.Replace(".xslt", "_SubReport.xslt");
        }

        public SubReport(SubReport subReport)
        {
            Stylesheet = subReport.Stylesheet;
            // The context items are new objects, so edits to the copy do not reach the source.
            Context = subReport.Context.ConvertAll(item => new ReportContextItem {I18N = item.I18N, Name = item.Name, Value = item.Value});
        }

        /// <summary>
        /// Excluded from the XML; it only feeds the stylesheet instruction.
        /// </summary>
        [XmlIgnore] public string Stylesheet;

        [XmlArray("context")]
        [XmlArrayItem("item")]
        public List<ReportContextItem> Context { get; set; } = new List<ReportContextItem>();

        [XmlAttribute("title")]
        public string Title { get; set; }

        [XmlElement("subject")]
        public List<SubReportSubject> Subjects { get; set; } = new List<SubReportSubject>();

        public XDocument Serialize()
        {
            var document = new XDocument(new XDeclaration("1.0", "utf-8", "yes"));

            var ns = new XmlSerializerNamespaces();
            ns.Add("", "");
            using (var writer = document.CreateWriter())
            {
                Serializer.Serialize(writer, this, ns);
            }

            // A null Stylesheet gives an empty href.
            document.AddFirst(new XProcessingInstruction("xml-stylesheet", "type=\"text/xsl\" href=\"" + Stylesheet + "\""));

            return document;
        }
    }
}
