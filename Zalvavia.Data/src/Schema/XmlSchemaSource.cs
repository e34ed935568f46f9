/*
 * Stores a schema tree as XML: each object is an object element with type and name attributes,
 * property child elements and nested child objects. A source is built either by serializing a
 * DbSchema or from a given document. Both the constructor and the Xml property copy the document,
 * so outside changes never reach the stored one. GetObjectDefinitions reads objects back as
 * name-value dictionaries, finding them by type under a dotted parent path.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.Xml.XPath;

namespace Zalvavia.Data.Schema
{
    public class XmlSchemaSource : IDbSchemaSource
    {
        readonly XDocument _xml;
        public XDocument Xml => new(_xml);
        public DbProvider Provider { get; }

        public XmlSchemaSource(DbSchema schema)
        {
            Provider = schema.Provider;
            _xml = new XDocument(ToXml(schema));
        }

        public XmlSchemaSource(DbProvider provider, XDocument xml)
        {
            Provider = provider;
            _xml = new XDocument(xml);
        }

        public IEnumerable<Dictionary<string, object?>> GetObjectDefinitions(DbSchemaObjectType objectType, string qualifiedParent)
        {
            // Example: parent "app.orders" gives object[@name = 'app']/object[@name = 'orders']/,
            // and the requested type is matched one level below. The path starts at the document,
            // so the first step matches the root object.
            var parentPath = string.IsNullOrEmpty(qualifiedParent)
                ? string.Empty
                : string.Join(string.Empty, qualifiedParent.Split('.').Select(name => "object[@name = '" + name + "']/"));

            foreach (var element in _xml.XPathSelectElements(parentPath + $"object[@type = '{objectType}']"))
            {
                var definition = new Dictionary<string, object?>
                {
                    ["Name"] = (string?)element.Attribute("name"),
                };

                foreach (var property in element.Elements("property"))
                {
                    // An element value, as written for properties ending in Xml, comes back as XML
                    // text; other values, including CDATA code, come back as plain strings.
                    definition[property.Attribute("name").Value] = property.HasElements
                        ? property.Elements().First().ToString()
                        : property.Value;
                }

                yield return definition;
            }
        }

        static XElement ToXml(DbSchemaBase obj)
        {
            return new XElement("object",
                new XAttribute("type", obj.ObjectType),
                new XAttribute("name", obj.Name),
                ToXml(obj.Properties),
                obj.Children.ObjectTypes
                    .SelectMany(t => obj.Children[t].Select(ToXml))
            );
        }

        static IEnumerable<XElement> ToXml(DbSchemaBase.ObjectProperties properties)
        {
            foreach (var name in properties.Names)
            {
                // The name is already carried by the element's name attribute.
                if (name.Equals("Name", System.StringComparison.OrdinalIgnoreCase))
                {
                    continue;
                }

                var val = properties[name];
                // Null and false properties are omitted, so they are simply absent from the
                // definitions read back.
                if (val is null || (val is bool b && !b))
                {
                    continue;
                }

                // Only the property named exactly Code is kept, wrapped as CDATA; other names
                // beginning with Code are left out.
                if (name.StartsWith("Code", System.StringComparison.OrdinalIgnoreCase))
                {
                    if (!name.Equals("Code", System.StringComparison.OrdinalIgnoreCase))
                    {
                        continue;
                    }

                    val = new XCData(val.ToString()!);
                }

                if (name.EndsWith("Xml", System.StringComparison.OrdinalIgnoreCase))
                {
                    // Stored as a nested element so that GetObjectDefinitions sees HasElements and
                    // returns the XML text.
                    val = XElement.Parse(val.ToString()!);
                }

                yield return new XElement("property", new XAttribute("name", name), val);
            }
        }
    }
}
