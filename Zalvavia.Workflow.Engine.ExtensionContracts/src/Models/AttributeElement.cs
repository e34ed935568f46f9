/*
 * One key with its values: the key is written as an XML attribute and each value as a repeated
 * value element.
 */
using System.Xml.Serialization;

namespace Zalvavia.Workflow.Engine.ExtensionContracts.v1.Models
{
    public class AttributeElement
    {
        [XmlAttribute(AttributeName = "key")]
        public string Key { get; set; }
        [XmlElement(ElementName = "value")]
        public string[] Values { get; set; }
    }
}
