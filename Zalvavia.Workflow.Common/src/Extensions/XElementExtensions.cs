using System.Xml.Linq;

namespace Zalvavia.Workflow.Common.Extensions
{
    public static class XElementExtensions
    {
        /// <summary>
        /// Value of the attribute, or <paramref name="defaultValue"/> when the element (may be
        /// null) has no such attribute.
        /// </summary>
        public static string GetAttributeValueOrDefault(this XElement element, XName name, string defaultValue = "")
            => element?.Attribute(name)?.Value ?? defaultValue;

        /// <summary>
        /// Value of the element, or <paramref name="defaultValue"/> when the element is null
        /// (e.g. the result of Element(...) for a missing child).
        /// </summary>
        public static string GetElementValueOrDefault(this XElement element, string defaultValue = "")
            => element?.Value ?? defaultValue;

        /// <summary>
        /// The element's content as XML text (its child nodes, without the element's own tags).
        /// </summary>
        public static string InnerXml(this XElement element)
            => string.Concat(element.Nodes());
    }
}
