/*
 * Keeps a group's count for each severity level and derives the group color from the highest level
 * that has findings, falling back to DefaultColor. The indexer and CreateCheckResult look levels
 * up by value, so the requested level must be present in Severities.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;

namespace Zalvavia.JobManagementServices.Report.Contracts.XmlReport
{
    public class GroupResults
    {
        [XmlElement("severity")]
        public List<XmlReportSeverity> Severities { get; set; } = new List<XmlReportSeverity>();

        [XmlIgnore]
        public string DefaultColor { get; set; }

        [XmlAttribute("reportcolor")]
        public string ReportColor
        {
            get => MaxSeverity()?.Color ?? DefaultColor;
            // XmlSerializer only writes read/write properties, so the empty setter lets the
            // derived color be written; a value read from XML is dropped.
            set { }
        }

        public XmlReportSeverity MaxSeverity()
        {
            // Levels with count 0 are skipped, and null is returned when every count is 0. For
            // example, counts {1:3, 2:0, 3:1} pick level 3.
            return Severities.Where(s => s.Count > 0).OrderBy(s => s.Level).LastOrDefault();
        }

        public int this[int severity]
        {
            // First throws InvalidOperationException when no entry has that level. With duplicate
            // levels, only the first entry is read or written.
            get => Severities.First(s => s.Level == severity).Count;
            set => Severities.First(s => s.Level == severity).Count = value;
        }

        public CheckResult CreateCheckResult(int level)
        {
            var severity = Severities.First(s => s.Level == level);
            return new CheckResult
            {
                Name = severity.Name,
                I18N = severity.I18N,
                Color = severity.Color,
                Level = severity.Level
            };
        }

        public GroupResults DeepClone()
        {
            // The severities are new objects, so changing counts on the clone leaves this instance
            // untouched.
            return new GroupResults
            {
                DefaultColor = DefaultColor,
                Severities = Severities.ConvertAll(s => new XmlReportSeverity
                {
                    Level = s.Level,
                    I18N = s.I18N,
                    Name = s.Name,
                    Color = s.Color,
                    Count = s.Count
                })
            };
        }
    }
}
