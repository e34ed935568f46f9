/*
 * Holds one report table and converts it to and from section XML. One constructor builds it from
 * an id, a title and headers; the other reads all of them, plus the item rows, from a section
 * element. AddItem appends rows afterwards. ToXElement writes the element back, passing the title,
 * the headers and every row value through the given localization's GetFromWrapped, while the id is
 * written as stored.
 */
#nullable enable

using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace Zalvavia.Workflow.Engine.Reporting
{
    /// <summary>
    /// A table in a report panel: a title, column headers and rows of items, read from and written
    /// to section XML: &lt;section id=""&gt;&lt;title/&gt;&lt;header/&gt;...&lt;item border_top=""&gt;&lt;value/&gt;...&lt;/item&gt;&lt;/section&gt;.
    /// </summary>
    public class ReportSection
    {
        public const string ElementName = "section";
        private const string TitleElement = "title";
        private const string HeaderElement = "header";
        private const string IdAttribute = "id";

        private readonly List<string> _headers = new List<string>();
        private readonly List<ReportSectionItem> _items = new List<ReportSectionItem>();

        public string Id { get; }
        public string Title { get; set; }
        public IReadOnlyList<string> Headers => _headers;
        public IReadOnlyList<ReportSectionItem> Items => _items;

        public ReportSection(string id, string title, string[]? headers)
        {
            Id = id;
            Title = title;
            // A null headers array gives an empty header list.
            _headers.AddRange(headers ?? []);
        }

        /// <summary>
        /// Explicit id and title override the element's own; an empty value counts as not given.
        /// </summary>
        public ReportSection(XElement sectionElement, string? sectionId = null, string? title = null)
        {
            // A missing id attribute or title element gives an empty string. For example,
            // sectionId "s1" wins over id="x", while "" falls back to "x".
            Id = string.IsNullOrEmpty(sectionId) ? sectionElement.Attribute(IdAttribute)?.Value ?? string.Empty : sectionId;
            Title = string.IsNullOrEmpty(title) ? sectionElement.Element(TitleElement)?.Value ?? string.Empty : title;
            // Headers and items keep document order, and each header is the element's full text
            // content.
            _headers.AddRange(sectionElement.Elements(HeaderElement).Select(header => header.Value));
            _items.AddRange(sectionElement.Elements(ReportSectionItem.ElementName).Select(item => new ReportSectionItem(item)));
        }

        public void AddItem(ReportSectionItem item) => _items.Add(item);

        public XElement ToXElement(IWorkflowEngineLocalization localization)
            => new XElement(ElementName,
                new XAttribute(IdAttribute, Id),
                new XElement(TitleElement, localization.GetFromWrapped(Title)),
                _headers.Select(header => new XElement(HeaderElement, localization.GetFromWrapped(header))),
                _items.Select(item => item.ToXElement(localization)));
    }
}
