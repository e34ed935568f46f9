using System.Xml.Linq;

namespace Zalvavia.Workflow.Extension.VALMEMEX;

/// <summary>
/// Helpers for comparing XML fragments by content.
/// </summary>
internal static class XmlUtility
{
    /// <summary>
    /// Returns a copy in a canonical form, so that fragments differing only in attribute order,
    /// namespace declarations, comments, processing instructions or whitespace-only text give the
    /// same string. Element order is kept, as it carries meaning.
    /// </summary>
    public static XDocument Normalize(XDocument document) => new(Normalize(document.Root!));

    private static XElement Normalize(XElement element) => new(element.Name,
        element.Attributes().Where(a => !a.IsNamespaceDeclaration).OrderBy(a => a.Name.ToString(), StringComparer.Ordinal).Select(a => new XAttribute(a.Name, a.Value)),
        element.Nodes().Select(node => node switch
        {
            XElement child => Normalize(child),
            XText text when !string.IsNullOrWhiteSpace(text.Value) => new XText(text.Value),
            _ => (XNode?)null
        }));
}
