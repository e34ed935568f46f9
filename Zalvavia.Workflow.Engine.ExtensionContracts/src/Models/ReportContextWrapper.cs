/*
 * XML root element root holding each report context as a repeated reportContext element, with no
 * wrapper element.
 */
using System.Xml.Serialization;

namespace Zalvavia.Workflow.Engine.ExtensionContracts.v1.Models
{
    [XmlRoot(ElementName = "root")]
    public class ReportContextWrapper
    {
        [XmlElement(ElementName = "reportContext")]
        public ReportContextDto[] ReportContexts { get; set; }
    }
}
