using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Zalvavia.JobManagementServices.Report.Contracts.XmlReport
{
    /// <summary>
    /// Findings of a check, grouped into subjects.
    /// </summary>
    public class ReportFindings
    {
        /// <summary>
        /// Das Counter Attribut, welches beim Serializieren verwendet wird,
        /// ist schreibgeschuetzt, da es sich aus den Findingscounts der 
        /// Subjects zusammensetzt. Werden allerdings die Ergebnisse aus deren
        /// XML eingelesen, so ist dieses Attribut nicht besetzt und kann mit
        /// Hilfe der Hilfsvariable DeserializedCount auf den korrekten Wert
        /// gesetzt werden.
        /// </summary>
        [XmlIgnore]
        public int DeserializedCount { get; set; }

        [XmlElement("count")]
        public int Count
        {
            // Always the sum of the subject counts; a value read from XML goes only into
            // DeserializedCount.
            get => Subjects.Sum(s => s.Count);
            set => DeserializedCount = value;
        }

        /// <summary>
        /// The count element is left out when there are no findings.
        /// </summary>
        public bool ShouldSerializeCount() => Count > 0;

        [XmlArray("columns")]
        [XmlArrayItem("column")]
        public List<string> Columns { get; set; } = new List<string>();

        public bool ShouldSerializeColumns() => Columns?.Count > 0;
        
        [XmlElement("subject")]
        public List<ReportSubject> Subjects { get; set; } = new List<ReportSubject>();
    }
}
