/*
 * Holds one report row and converts it to and from an item element, with one value element per
 * column in order. Reading parses border_top with bool.TryParse; writing emits it as "true" or
 * "false" and localizes each value through GetFromWrapped.
 */
#nullable enable

using System.Linq;
using System.Xml.Linq;

namespace Zalvavia.Workflow.Engine.Reporting
{
    /// <summary>
    /// One row of a report section, one value per column; BorderTop draws a line above the row.
    /// </summary>
    public class ReportSectionItem
    {
        public const string ElementName = "item";
        private const string ValueElement = "value";
        private const string BorderTopAttribute = "border_top";

        public bool BorderTop { get; }
        public string[] Values { get; }

        public ReportSectionItem(bool borderTop, string[] values)
        {
            BorderTop = borderTop;
            Values = values;
        }

        /// <summary>
        /// A missing or unparsable border_top, such as "yes", gives false; both "True" and "true"
        /// give true.
        /// </summary>
        public ReportSectionItem(XElement itemElement)
            : this(bool.TryParse(itemElement.Attribute(BorderTopAttribute)?.Value, out var borderTop) && borderTop,
                itemElement.Elements(ValueElement).Select(value => value.Value).ToArray())
        {
        }

        public XElement ToXElement(IWorkflowEngineLocalization localization)
            => new XElement(ElementName,
                new XAttribute(BorderTopAttribute, BorderTop),
                Values.Select(value => new XElement(ValueElement, localization.GetFromWrapped(value))));
    }
}
