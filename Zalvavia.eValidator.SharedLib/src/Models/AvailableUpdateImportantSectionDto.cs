/*
 * XML mapping that puts Type in an attribute and Text in the element's text content.
 */
using System.Xml.Serialization;

namespace Zalvavia.eValidator.SharedLib.Models
{
    public class AvailableUpdateImportantSectionDto
    {
        [XmlAttribute]
        public AvailableUpdateImportantSectionType Type { get; set; }

        [XmlText]
        public string Text { get; set; }
    }
}
