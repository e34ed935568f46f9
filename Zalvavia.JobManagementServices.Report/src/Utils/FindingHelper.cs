/*
 * Builds and strips the inline markup that finding strings carry: a self-closing link element
 * placed before the finding data, and a column wrapper whose entities are decoded back to plain
 * text.
 */
using System.Xml.Linq;

namespace Zalvavia.JobManagementServices.Report.Contracts.Utils
{
    public static class FindingHelper
    {
        /// <summary>
        /// The href and target are written through XAttribute, so they are escaped; the data is
        /// appended as is after the element. For example, href "a&amp;b" and data "x" give &lt;link
        /// href="a&amp;amp;b" /&gt;x.
        /// </summary>
        public static string GenerateLinkData(string href, string data, string target)
        {
            var link = new XElement("link", new XAttribute("href", href));
            if (!string.IsNullOrEmpty(target))
            {
                link.Add(new XAttribute("target", target));
            }
            return link.ToString(SaveOptions.DisableFormatting) + data;
        }

        public static string RemoveColumnMarkerAndUnescape(this string finding)
        {
            // Only strings that begin with the column marker change. For them, every column tag is
            // removed and the four entities are replaced. A null string throws, since StartsWith
            // is called on it.
            return !finding.StartsWith("<column>") ? 
                finding : 
                finding.Replace("<column>", string.Empty)
                    .Replace("</column>", string.Empty)
                    .Replace("&amp;", "&")
                    .Replace("&lt;", "<")
                    .Replace("&gt;", ">")
                    .Replace("&quot;", "\"");
        }
    }
}
