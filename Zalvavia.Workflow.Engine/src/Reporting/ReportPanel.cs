/*
 * Models one collapsible report panel that holds sections and nested child panels, each keyed by
 * id. It is built either from plain values or recursively from a "panel" XML element, and it is
 * written back to XML with a localized title. The XML constructor registers the panel and every
 * descendant in a dictionary the caller supplies, which gives a flat id lookup next to the tree.
 * ToXElement writes child panels first and then sections, each sorted by key, so the output does
 * not depend on insertion order.
 */
#nullable enable

using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;
using Zalvavia.Configuration;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Common.Extensions;
using Zalvavia.Workflow.Engine.Extensions;

namespace Zalvavia.Workflow.Engine.Reporting
{
    public class ReportPanel
    {
        public const string ElementName = "panel";
        private const string TitleElement = "title";
        private const string IdAttribute = "id";
        private const string IsExpandedAttribute = "is_expanded";

        public string Id { get; }
        public string ParentPanelId { get; }
        public string Title { get; set; }
        public bool IsExpanded { get; set; }

        public IReadOnlyDictionary<string, ReportSection> Sections => _sections;

        /// <summary>
        /// Keyed by section id: SetSection with an id already present replaces the earlier section.
        /// </summary>
        private readonly Dictionary<string, ReportSection> _sections = new Dictionary<string, ReportSection>();
        /// <summary>
        /// Keyed by child id and read only during serialization, where each child adds its own
        /// subtree.
        /// </summary>
        private readonly Dictionary<string, ReportPanel> _childPanels = new Dictionary<string, ReportPanel>();

        public ReportPanel(string id, string parentPanelId, string title, bool isExpanded)
        {
            Id = id;
            ParentPanelId = parentPanelId;
            Title = title;
            IsExpanded = isExpanded;
        }

        public ReportPanel(Dictionary<string, ReportPanel> panelsDictionary, string parentPanelId, XElement panelElement,
            string? panelId = null, string? title = null, bool? isExpanded = null)
        {
            ParentPanelId = parentPanelId;
            // An explicit panelId wins unless it is null or empty; otherwise the id attribute is
            // used, falling back to an empty string.
            Id = string.IsNullOrEmpty(panelId) ? panelElement.GetAttributeValueOrDefault(IdAttribute, "") : panelId;
            // When no isExpanded is passed and the attribute is missing, the default text
            // bool.FalseString is converted, so the panel starts collapsed.
            IsExpanded = isExpanded ?? panelElement.GetAttributeValueOrDefault(IsExpandedAttribute, bool.FalseString).ToBool();
            Title = string.IsNullOrEmpty(title) ? panelElement.Element(TitleElement).GetElementValueOrDefault("") : title;

            // Add to the dictionary, so that it can be added as a child later
            panelsDictionary[Id] = this;
            // Only direct "panel" children are visited; each recursive call registers itself and
            // its own descendants with this panel's Id as parent, so a duplicate id overwrites
            // earlier entries in both maps.
            foreach (var childPanelElement in panelElement.Elements(ElementName))
            {
                AddChildPanel(new ReportPanel(panelsDictionary, Id, childPanelElement));
            }

            foreach (var sectionElement in panelElement.Elements("section"))
            {
                SetSection(new ReportSection(sectionElement));
            }
        }

        public void SetSection(ReportSection section)
        {
            _sections[section.Id] = section;
        }

        public void AddChildPanel(ReportPanel child)
        {
            _childPanels[child.Id] = child;
        }

        /// <summary>
        /// Serializes this object into an XElement that looks like this:
        /// <panel id=""><title></title></panel>
        /// </summary>
        public XElement ToXElement(IWorkflowEngineLocalization localization)
        {
            // The stored Title is passed through the localization's GetFromWrapped, so the XML
            // holds the localized text rather than the raw value.
            var element = new XElement(ElementName,
                                new XAttribute(IdAttribute, Id),
                                new XAttribute(IsExpandedAttribute, IsExpanded),
                                new XElement(TitleElement, localization.GetFromWrapped(Title))
                        );

            foreach (var child in _childPanels.OrderBy(child => child.Key))
            {
                element.Add(child.Value.ToXElement(localization));
            }

            foreach (var sectionElement in _sections.OrderBy(section => section.Key))
            {
                element.Add(sectionElement.Value.ToXElement(localization));
            }
            return element;
        }
    }
}
