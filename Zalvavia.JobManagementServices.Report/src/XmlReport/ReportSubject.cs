/*
 * Turns encoded finding strings into finding elements for one subject and reads their text back.
 * The setter recognizes a leading link element, an fx header whose key=value pairs become
 * attributes, a raw flag that parses the rest as XML, and column markup; any other string becomes
 * plain text. A subject with empty details and only empty findings counts as a dummy and omits
 * details, findings and infoonly.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.Serialization;
using System.Xml.XPath;

namespace Zalvavia.JobManagementServices.Report.Contracts.XmlReport
{
    public class ReportSubject
    {
        [XmlElement("details")]
        public string Details { get; set; }

        public bool ShouldSerializeDetails() => !IsDummy;

        [XmlElement("link")]
        public List<string> Links { get; set; }
        [XmlAnyElement]
        public List<XElement> SerializableFindings { get; set; } = new List<XElement>();

        /// <summary>
        /// An empty findings list also counts as all empty.
        /// </summary>
        private bool IsDummy => string.IsNullOrEmpty(Details) && Findings.All(string.IsNullOrEmpty);

        [XmlIgnore]
        public List<string> Findings
        {
            // Value joins all descendant text, so a column finding reads back as its column texts
            // without separators, and attributes are lost.
            get => SerializableFindings.Select(f => f.Value).ToList();
            set
            {
                SerializableFindings.Clear();
                foreach (var rawFinding in value)
                {
                    var findingElement = new XElement("finding");
                    var finding = rawFinding;
                    if (finding.StartsWith("<link"))
                    {
                        // If "/>" is missing, IndexOf gives -1, so endOfNode is 1 and
                        // XElement.Parse throws. With a link prefix, the link element itself
                        // becomes the finding element.
                        var endOfNode = finding.IndexOf("/>", System.StringComparison.Ordinal) + 2;
                        findingElement = XElement.Parse(finding.Substring(0, endOfNode));
                        finding = finding.Substring(endOfNode);
                    }

                    // This test uses rawFinding, so a link prefix turns raw mode off.
                    var raw = rawFinding.StartsWith("<fx>raw=true");
                    if (raw)
                    {
                        var endOffset = rawFinding.IndexOf("</fx>", System.StringComparison.Ordinal);
                        try
                        {
                            // For example, "<fx>raw=true</fx><b>x</b>" gives
                            // <finding><b>x</b></finding>. Invalid XML falls back to an empty
                            // finding that is handled as plain text.
                            findingElement = XElement.Parse($"<finding>{rawFinding.Substring(endOffset + 5)}</finding>");
                        }
                        catch
                        {
                            findingElement = new XElement("finding");
                            raw = false;
                        }
                    }

                    if (finding.StartsWith("<fx>"))
                    {
                        // A missing "</fx>" makes Substring throw. Each comma-separated part with
                        // an "=" becomes an attribute, and extra parts are dropped: "a=1,b,c=2=3"
                        // sets a="1" and c="2". raw="true" is set here as well.
                        var infoEnd = finding.IndexOf("</fx>", System.StringComparison.Ordinal);
                        var infoStr = finding.Substring(4, infoEnd - 4);
                        var infos = infoStr.Split(',');
                        foreach (var info in infos)
                        {
                            var keyValue = info.Split('=');
                            if (keyValue.Length >= 2)
                            {
                                findingElement.SetAttributeValue(keyValue[0], keyValue[1]);
                            }
                        }

                        // In raw mode the parsed children stay. Otherwise the text after "</fx>"
                        // becomes escaped element text.
                        if (!raw)
                        {
                            findingElement.Value = finding.Substring(infoEnd + 5);
                        }
                    }
                    else if (rawFinding.StartsWith("<column>"))
                    {
                        // Column markup is parsed so that each column stays a child element. After
                        // a link prefix, this test on rawFinding fails and the columns stay text.
                        findingElement = XElement.Parse($"<finding>{rawFinding}</finding>");
                    }
                    else
                    {
                        // After a link prefix, the remaining text goes into the link element.
                        findingElement.Value = finding;
                    }
                    SerializableFindings.Add(findingElement);
                }
            }
        }

        public bool ShouldSerializeSerializableFindings() => !IsDummy;

        [XmlIgnore]
        public int ColumnCount
        {
            get
            {
                var findingElement = SerializableFindings.FirstOrDefault();

                // Only the first finding's columns are counted; this is 0 when there are no
                // findings.
                return findingElement?.XPathSelectElements("column").Count() ?? 0;
            }
        }
        
        [XmlElement("infoonly")]
        public string InfoOnlyString
        {
            // IsInfo is written as an empty infoonly element, and null makes the serializer omit
            // it. Reading an empty element sets IsInfo.
            get => IsInfo ? string.Empty : null;
            set => IsInfo = value == string.Empty;
        }

        [XmlIgnore]
        public bool IsInfo { get; set; }

        public bool ShouldSerializeInfoOnlyString() => !IsDummy;
        
        /// <summary>
        /// Defaults to 1. ReportFindings adds these up for its count element.
        /// </summary>
        [XmlIgnore]
        public int Count { get; set; } = 1;
    }
}
