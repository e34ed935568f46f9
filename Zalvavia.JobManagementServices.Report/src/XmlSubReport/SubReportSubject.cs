/*
 * A sub-report subject whose findings are plain text or rows of column elements. Each column is
 * tagged with the i18n key of the header at the same position. ColumnHeaders must be set before
 * Findings, since the setter reads them.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace Zalvavia.JobManagementServices.Report.Contracts.XmlSubReport
{
    public class SubReportSubject
    {
        [XmlElement("details")]
        public string Details { get; set; }

        [XmlArray("header")]
        [XmlArrayItem("column")]
        public List<SubReportColumn> ColumnHeaders { get; set; } = new List<SubReportColumn>();
        
        /// <summary>
        /// The header element is left out when there are no headers.
        /// </summary>
        public bool ShouldSerializeColumnHeaders() => ColumnHeaders?.Count > 0 ;

        [XmlAnyElement]
        public List<XElement> SerializableFindings { get; set; } = new List<XElement>();

        [XmlIgnore]
        public List<string> Findings
        {
            get => SerializableFindings.Select(f => f.Value).ToList();
            set
            {
                SerializableFindings.Clear();
                foreach (var rawFinding in value)
                {
                    var findingElement = new XElement("finding");

                    if (rawFinding.StartsWith("<column>"))
                    {
                        // The row must be well-formed XML once wrapped, or Parse throws.
                        findingElement = XElement.Parse($"<finding>{rawFinding}</finding>");

                        int columnIndex = 0;
                        foreach (var (column, index) in findingElement.XPathSelectElements("column").Select((column, index) => (column, index)))
                        {
                            // Columns beyond the headers get "-". For example, 3 columns and 2
                            // headers get the keys h0, h1 and "-".
                            column.SetAttributeValue("i18n", index < ColumnHeaders.Count ? ColumnHeaders[index].I18N : "-");
                            columnIndex++;
                        }

                        // Short rows are padded, so 1 column and 3 headers adds two empty columns
                        // with the second and third keys.
                        if (columnIndex < ColumnHeaders.Count)
                        {
                            foreach (var column in ColumnHeaders.Skip(columnIndex))
                            {
                                findingElement.Add(new XElement("column", new XAttribute("i18n", column.I18N)));
                            }
                        }
                    }
                    else
                    {
                        // Plain findings ignore the headers and are stored as escaped text.
                        findingElement.Value = rawFinding;
                    }
                    SerializableFindings.Add(findingElement);
                }
            }
        }
    }
}
