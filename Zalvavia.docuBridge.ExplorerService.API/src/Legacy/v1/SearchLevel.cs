using System;
using System.Xml.Linq;

namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    /// <summary>
    /// A search level that is used to build hierarchical search results,
    /// e.g. to display folder objects as big buttons and submissions in the list.
    /// </summary>
    public class SearchLevel
    {
        /// <summary>
        /// Gets or sets the key of this search level.
        /// </summary>
        public string Key { get; set; }

        /// <summary>
        /// Gets or sets whether to use a preferred defined value list when creating a new object
        /// of the type of the defined value list attached to this level.
        /// </summary>
        public bool UseDefinedValueList { get; set; }

        internal XElement ToXml()
        {
            // Key is always written, even when null. In that case XAttribute throws.
            XElement xml = new XElement(SearchCriteria.XNames.Level, new XAttribute(SearchCriteria.XNames.Key, Key));
            // DefValueList is written only when true, because the parser defaults it to false.
            if (UseDefinedValueList) { xml.Add(new XAttribute(SearchCriteria.XNames.DefValueList, UseDefinedValueList)); }
            return xml;
        }

        internal static SearchLevel ParseXml(XElement element, bool ignoreErrors)
        {
            // Accepting null lets callers pass the result of an element lookup that found nothing.
            if(element == null) { return null; }

            if (element.Attribute(SearchCriteria.XNames.Key) == null)
            {
                // A level without a Key is skipped when errors are ignored, and its caller filters
                // out the null.
                if(ignoreErrors) { return null; }
                throw new Exception(string.Format("Missing attribute '{0}' of element '{1}'.", SearchCriteria.XNames.Key, SearchCriteria.XNames.Level));
            }

            return new SearchLevel()
            {
                Key = (string)element.Attribute(SearchCriteria.XNames.Key),
                UseDefinedValueList = SearchCriteria.ParseOptionalBoolAttribute(element, SearchCriteria.XNames.DefValueList, false, ignoreErrors)
            };
        }
    }
}
