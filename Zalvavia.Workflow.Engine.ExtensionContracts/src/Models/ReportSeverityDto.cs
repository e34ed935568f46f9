/*
 * One severity level with its name, color and count, all written as XML attributes;
 * ReportContextDto nests these as severity elements inside severities.
 */
using System.Xml.Serialization;

namespace Zalvavia.Workflow.Engine.ExtensionContracts.v1.Models
{
    public class ReportSeverityDto
    {
        [XmlAttribute(AttributeName = "level")]
        public int Level { get; set; }
        [XmlAttribute(AttributeName = "name")]
        public string Name { get; set; }
        [XmlAttribute(AttributeName = "color")]
        public string Color { get; set; }
        [XmlAttribute(AttributeName = "count")]
        public int Count { get; set; }
    }
}
