/*
 * XML form of a job template, with each property mapped to a lower-camel-case child element.
 */
using System.Xml.Serialization;

namespace Zalvavia.Workflow.Engine.ExtensionContracts.v1.Models
{
    public class JobTemplateDto
    {
        [XmlElement(ElementName = "id")]
        public string Id { get; set; }
        [XmlElement(ElementName = "name")]
        public string Name { get; set; }
        [XmlElement(ElementName = "technicalName")]
        public string TechnicalName { get; set; }
        [XmlElement(ElementName = "description")]
        public string Description { get; set; }
        /// <summary>
        /// Written as one categories element holding one category element per entry; a null array
        /// writes no categories element.
        /// </summary>
        [XmlArray("categories")]
        [XmlArrayItem("category")]
        public string[] Categories { get; set; }
        [XmlElement(ElementName = "previewImage")]
        public string PreviewImage { get; set; }
        [XmlElement(ElementName = "configurable")]
        public bool Configurable { get; set; }
        [XmlElement(ElementName = "isUserSelectable")]
        public bool IsUserSelectable { get; set; }
    }
}
