using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;
using Microsoft.Extensions.Logging;
using Zalvavia.Configuration;

namespace Zalvavia.Workflow.Common
{
    /// <summary>
    /// XML helpers shared by the engine and the extensions: building report documents, reading
    /// values, loading, validating and verifying XML files.
    /// </summary>
    public static class XmlHelper
    {
        /// <summary>
        /// Prefixes bound to the namespace of unprefixed elements by SetNamespaces, so XPaths such
        /// as "//xxx:leaf" or "any:title" work whether that namespace is empty (ICH index files) or
        /// a default namespace (e.g. urn:hl7-org:v3).
        /// </summary>
        private static readonly string[] DefaultNamespaceAliases = { "xxx", "jw", "any", "d" };

        private static readonly Regex EscapedCharRegex = new(@"\[#x([0-9A-Fa-f]{1,6})\]");

        public static XmlElement Child(this XmlDocument doc, string name, string value = "", params XmlAttribute[] attributes)
        {
            var element = doc.CreateElement(name);
            if (!string.IsNullOrEmpty(value))
            {
                element.InnerText = value;
            }

            foreach (var attribute in attributes.Where(a => a != null))
            {
                element.Attributes.Append(attribute);
            }

            return element;
        }

        public static XmlAttribute Attr(this XmlDocument doc, string name, string value)
        {
            var attribute = doc.CreateAttribute(name);
            attribute.Value = value ?? string.Empty;
            return attribute;
        }

        /// <summary>
        /// Adds a value below <paramref name="parent"/>: a name starting with '@' sets that
        /// attribute, any other name appends a child element holding the value.
        /// </summary>
        public static XmlNode Append(this XmlDocument doc, XmlNode parent, string name, string value)
        {
            if (name.StartsWith('@'))
            {
                return parent.Attributes!.Append(Attr(doc, name[1..], value));
            }

            return parent.AppendChild(Child(doc, name, value))!;
        }

        /// <summary>
        /// Value of the first node selected by <paramref name="xpath"/> below <paramref name="node"/>
        /// (attribute value or inner text), or <paramref name="defaultValue"/> if nothing matches.
        /// </summary>
        public static string GetXmlValue(this XmlNode node, string xpath, string defaultValue = "")
            => GetXmlValue(node, xpath, null, defaultValue);

        public static string GetXmlValue(this XmlNode node, string xpath, XmlNamespaceManager nsmgr, string defaultValue = "")
        {
            if (node == null)
            {
                return defaultValue;
            }

            var selected = nsmgr == null ? node.SelectSingleNode(xpath) : node.SelectSingleNode(xpath, nsmgr);
            return selected == null ? defaultValue : ValueFromNode(selected, defaultValue);
        }

        public static string ValueFromNode(this XmlNode node, string defaultValue = "")
            => node == null ? defaultValue : node is XmlAttribute attribute ? attribute.Value : node.InnerText;

        public static T ValueFromNode<T>(this XmlNode node, T defaultValue = default)
            => node == null ? defaultValue : (T)Convert.ChangeType(ValueFromNode(node), typeof(T));

        /// <summary>
        /// Loads an XML file. With <see cref="DtdProcessing.Parse"/> external DTDs are resolved;
        /// in offline mode only through the URI mapping file (and local files), never from the web.
        /// </summary>
        public static XmlDocument LoadXmlFile(string path, DtdProcessing dtdProcessing, bool offlineValidation = false, string uriMappingsPath = "")
        {
            var settings = new XmlReaderSettings
            {
                DtdProcessing = dtdProcessing,
                XmlResolver = new MappingXmlResolver(uriMappingsPath, offlineValidation)
            };
            var document = new XmlDocument { XmlResolver = null };
            using var reader = XmlReader.Create(path, settings);
            document.Load(reader);
            return document;
        }

        /// <summary>
        /// Registers every prefix declared in the document, binds the namespace of the document's
        /// unprefixed elements to the <see cref="DefaultNamespaceAliases"/>, and adds the extra
        /// namespaces ("prefix=uri" pairs, see <see cref="ExtractNamespacesFromString"/>).
        /// Prefixes already bound keep their first URI.
        /// </summary>
        public static void SetNamespaces(XmlNamespaceManager nsmgr, XmlDocument doc, string namespaces = null)
        {
            var root = doc.DocumentElement;
            if (root != null)
            {
                foreach (var declaration in doc.GetElementsByTagName("*").Cast<XmlElement>().SelectMany(e => e.Attributes.Cast<XmlAttribute>()).Where(a => a.Prefix == "xmlns"))
                {
                    AddNamespace(nsmgr, declaration.LocalName, declaration.Value);
                }

                var defaultNamespace = string.IsNullOrEmpty(root.Prefix) ? root.NamespaceURI : root.GetNamespaceOfPrefix(string.Empty);
                foreach (var alias in DefaultNamespaceAliases)
                {
                    AddNamespace(nsmgr, alias, defaultNamespace);
                }
            }

            foreach (var (prefix, uri) in ExtractNamespacesFromString(namespaces))
            {
                AddNamespace(nsmgr, prefix, uri);
            }
        }

        /// <summary>
        /// Parses "prefix=uri" pairs separated by ';', ',' or whitespace; an "xmlns:" before the
        /// prefix and quotes around the URI are allowed ("xmlns:v3='urn:hl7-org:v3'").
        /// </summary>
        public static List<(string Prefix, string Uri)> ExtractNamespacesFromString(string namespaces)
        {
            var result = new List<(string, string)>();
            foreach (var entry in (namespaces ?? string.Empty).Split(new[] { ';', ',', ' ', '\t', '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries))
            {
                var separator = entry.IndexOf('=');
                if (separator <= 0)
                {
                    continue;
                }

                var prefix = entry[..separator].Trim();
                prefix = prefix.StartsWith("xmlns:") ? prefix[6..] : prefix;
                result.Add((prefix, entry[(separator + 1)..].Trim().Trim('\'', '"')));
            }

            return result;
        }

        private static void AddNamespace(XmlNamespaceManager nsmgr, string prefix, string uri)
        {
            if (string.IsNullOrEmpty(prefix) || prefix == "xml" || prefix == "xmlns" || nsmgr.HasNamespace(prefix))
            {
                return;
            }

            nsmgr.AddNamespace(prefix, uri ?? string.Empty);
        }

        /// <summary>
        /// Removes (or replaces by <paramref name="replacement"/>) every character that XML 1.0
        /// does not allow, keeping valid surrogate pairs.
        /// </summary>
        public static string MakeStringXmlCompliant(this string value, string replacement = "")
        {
            if (string.IsNullOrEmpty(value))
            {
                return value ?? string.Empty;
            }

            var sb = new StringBuilder(value.Length);
            for (var i = 0; i < value.Length; i++)
            {
                if (i + 1 < value.Length && XmlConvert.IsXmlSurrogatePair(value[i + 1], value[i]))
                {
                    sb.Append(value, i++, 2);
                }
                else
                {
                    sb.Append(XmlConvert.IsXmlChar(value[i]) ? value[i].ToString() : replacement);
                }
            }

            return sb.ToString();
        }

        public static string ReplaceInvalidCharacters(string value, string replacement)
            => MakeStringXmlCompliant(value, replacement);

        /// <summary>
        /// Encodes the quote characters (which break XPath string literals and attribute values)
        /// as "[#xHH]"; with <paramref name="includeInvalidChars"/> also the characters XML does not
        /// allow, so they survive <see cref="MakeStringXmlCompliant"/>. <see cref="RestoreNonXmlChars"/>
        /// reverses it.
        /// </summary>
        public static string ReplaceNonXmlChars(this string value, bool includeInvalidChars = false)
        {
            if (string.IsNullOrEmpty(value))
            {
                return value ?? string.Empty;
            }

            var sb = new StringBuilder(value.Length);
            foreach (var c in value)
            {
                var encode = c is '\'' or '"' || includeInvalidChars && !XmlConvert.IsXmlChar(c) && !char.IsSurrogate(c);
                sb.Append(encode ? $"[#x{(int)c:X2}]" : c.ToString());
            }

            return sb.ToString();
        }

        public static string RestoreNonXmlChars(string value)
            => string.IsNullOrEmpty(value) ? value ?? string.Empty
                : EscapedCharRegex.Replace(value, m => char.ConvertFromUtf32(Convert.ToInt32(m.Groups[1].Value, 16)));

        /// <summary>
        /// Path of element names from the document root, e.g. "/ectd:ectd/m1-administrative-information-and-prescribing-information/m1-eu";
        /// with <paramref name="withPositions"/> each step carries its position among equally named siblings.
        /// </summary>
        public static string GetAbsoluteNodePath(this XmlNode node, bool withPositions)
        {
            var steps = new List<string>();
            for (var current = node is XmlAttribute a ? a.OwnerElement : node; current is XmlElement element; current = current.ParentNode)
            {
                steps.Insert(0, withPositions ? $"{element.Name}[{GetPosition(element)}]" : element.Name);
            }

            return "/" + string.Join("/", steps) + (node is XmlAttribute attribute ? "/@" + attribute.Name : string.Empty);
        }

        /// <summary>
        /// Location of a leaf's parent in the backbone; <paramref name="withAttributes"/> adds the
        /// identifying attributes of each element (for log output).
        /// </summary>
        public static string GetLeafPath(this XmlNode node, bool withPositions, bool withAttributes = false)
        {
            if (!withAttributes)
            {
                return GetAbsoluteNodePath(node, withPositions);
            }

            var steps = new List<string>();
            for (var current = node; current is XmlElement element; current = current.ParentNode)
            {
                var attributes = string.Join(" and ", element.Attributes.Cast<XmlAttribute>()
                    .Where(a => a.Prefix != "xmlns" && a.Name != "xmlns")
                    .Select(a => $"@{a.Name}='{a.Value}'"));
                steps.Insert(0, element.Name + (withPositions ? $"[{GetPosition(element)}]" : string.Empty) + (attributes.Length > 0 ? $"[{attributes}]" : string.Empty));
            }

            return "/" + string.Join("/", steps);
        }

        /// <summary>
        /// Description of a leaf for findings: its ID, href, operation and title (title element
        /// text or title/@value), each as name=[value], empty ones left out, e.g.
        /// "ID=[a1] xlink:href=[m2/a.pdf] operation=[new] Title=[A]". The eCTD Proofreader's FixMD5
        /// reads the ID and href back out of checksum findings in this form.
        /// </summary>
        public static string GetLeafDescription(this XmlNode leaf, XmlNamespaceManager nsmgr)
        {
            if (leaf == null)
            {
                return string.Empty;
            }

            var titleNode = leaf.SelectSingleNode("*[local-name()='title']");
            var title = titleNode == null ? string.Empty : ValueFromNode(titleNode.Attributes?["value"] ?? titleNode);
            return LeafDescription(ValueFromNode(leaf.SelectSingleNode("@ID")), ValueFromNode(leaf.SelectSingleNode("@*[local-name()='href']")),
                ValueFromNode(leaf.SelectSingleNode("@operation")), title);
        }

        private static string LeafDescription(string id, string href, string operation, string title)
        {
            var parts = new[] { ("ID", id), ("xlink:href", href), ("operation", operation), ("Title", title) };
            return string.Join(" ", parts.Where(p => !string.IsNullOrWhiteSpace(p.Item2)).Select(p => $"{p.Item1}=[{p.Item2.Trim()}]"));
        }

        public static string GetLeafDescriptionModifiedFile(this XmlNode leaf, XmlNamespaceManager nsmgr)
        {
            var modifiedFile = ValueFromNode(leaf?.SelectSingleNode("@modified-file"));
            return GetLeafDescription(leaf, nsmgr) + (string.IsNullOrEmpty(modifiedFile) ? string.Empty : $" [modified-file: {modifiedFile}]");
        }

        public static string GetLeafDescriptionFromNav(this XPathNavigator leaf, XmlNamespaceManager nsmgr)
        {
            if (leaf?.UnderlyingObject is XmlNode node)
            {
                return GetLeafDescription(node, nsmgr);
            }

            var title = leaf?.SelectSingleNode("*[local-name()='title']");
            return LeafDescription(leaf?.GetAttribute("ID", string.Empty), leaf?.SelectSingleNode("@*[local-name()='href']")?.Value,
                leaf?.GetAttribute("operation", string.Empty), title?.SelectSingleNode("@value")?.Value ?? title?.Value);
        }

        /// <summary>
        /// Value of the attribute <paramref name="name"/> (no namespace) of the navigator's
        /// element, empty if missing.
        /// </summary>
        public static string GetAttributeFromXPathNavigator(this XPathNavigator navigator, string name)
            => navigator.GetAttribute(name, string.Empty);

        /// <summary>
        /// Positional XPath of a node without the leading '/', e.g. "ectd:ectd[1]/m1-eu[1]/leaf[3]".
        /// Unprefixed elements get <paramref name="namespacePrefix"/> when one is given, so the path
        /// can be selected again through a namespace manager binding that prefix.
        /// </summary>
        public static string GetXPathFromNavCursor(object cursor, string namespacePrefix)
        {
            var node = cursor is XPathNavigator navigator ? navigator.UnderlyingObject as XmlNode : cursor as XmlNode;
            var steps = new List<string>();
            for (var current = node; current != null && current is not XmlDocument; current = current is XmlAttribute attribute ? attribute.OwnerElement : current.ParentNode)
            {
                steps.Insert(0, current switch
                {
                    XmlAttribute attribute => "@" + attribute.Name,
                    XmlElement element => $"{(string.IsNullOrEmpty(element.Prefix) && !string.IsNullOrEmpty(namespacePrefix) ? namespacePrefix + ":" + element.LocalName : element.Name)}[{GetPosition(element)}]",
                    XmlText or XmlCDataSection => "text()",
                    _ => "node()"
                });
            }

            return string.Join("/", steps);
        }

        /// <summary>
        /// Replaces each "{{xpath:...}}" placeholder in an external enumeration XPath by the value
        /// of that XPath relative to the current node, so the enumeration can depend on the node.
        /// </summary>
        public static string ResolveExtNodeReference(string xPathExtEnum, XPathNavigator current, XmlNamespaceManager nsmgr)
        {
            const string start = "{{xpath:";
            var result = xPathExtEnum ?? string.Empty;
            for (var index = result.IndexOf(start, StringComparison.Ordinal); index >= 0; index = result.IndexOf(start, StringComparison.Ordinal))
            {
                var end = result.IndexOf("}}", index, StringComparison.Ordinal);
                if (end < 0)
                {
                    break;
                }

                var relative = result[(index + start.Length)..end];
                result = result.Replace(start + relative + "}}", current.SelectSingleNode(relative, nsmgr)?.Value ?? string.Empty);
            }

            return result;
        }

        /// <summary>
        /// Checks the enveloped RSA signature of an XML document, given as file path
        /// (<paramref name="isFile"/>) or as XML text.
        /// </summary>
        public static bool VerifyXmlFile(string xmlOrPath, string publicKeyXml, bool preserveWhitespace, bool isFile = false)
        {
            var document = new XmlDocument { PreserveWhitespace = preserveWhitespace, XmlResolver = null };
            if (isFile)
            {
                document.Load(xmlOrPath);
            }
            else
            {
                document.LoadXml(xmlOrPath);
            }

            return new XmlSignatureService(publicKeyXml).Check(document, false);
        }

        /// <summary>
        /// Validates a file against an XML schema: the given schema (with its target namespace)
        /// or, without one, the schemas named by the document's xsi:schemaLocation. Each problem is
        /// passed to <paramref name="onError"/> as (line, column, message).
        /// </summary>
        public static void ValidateXmlFile_Schema(ILogger logger, bool offlineValidation, string configPath, string xmlFile,
            Action<string, string, string> onError, string schemaLocation = "", string schemaNamespace = "")
            => ValidateFile(logger, xmlFile, onError, new MappingXmlResolver(Path.Combine(configPath ?? string.Empty, "DTD", "UriMappings.xml"), offlineValidation), schemaLocation, schemaNamespace);

        /// <summary>
        /// Like <see cref="ValidateXmlFile_Schema"/>, but schemas referenced by http(s) URI are kept
        /// in the folder <paramref name="localCache"/>: read from there, or downloaded once into it.
        /// </summary>
        public static void ValidateXmlFile_Schema_LocalCache(ILogger logger, string xmlFile, Action<string, string, string> onError,
            string localCache, string schemaLocation = "", string schemaNamespace = "")
            => ValidateFile(logger, xmlFile, onError, new MappingXmlResolver(string.Empty, false, localCache), schemaLocation, schemaNamespace);

        /// <summary>
        /// Validates a file against its DTD, or against <paramref name="dtdFile"/> when given
        /// (which then replaces the document's own document type).
        /// </summary>
        public static void ValidateXmlFile_DTD(ILogger logger, string xmlFile, Action<string, string, string> onError, string dtdFile = "")
        {
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, ValidationType = ValidationType.DTD, XmlResolver = new XmlUrlResolver() };
            settings.ValidationEventHandler += (_, e) => onError(e.Exception?.LineNumber.ToString() ?? "0", e.Exception?.LinePosition.ToString() ?? "0", e.Message);

            if (string.IsNullOrEmpty(dtdFile))
            {
                using var fileReader = XmlReader.Create(xmlFile, settings);
                while (fileReader.Read())
                {
                }

                return;
            }

            var document = new XmlDocument { PreserveWhitespace = true, XmlResolver = null };
            using (var plainReader = XmlReader.Create(xmlFile, new XmlReaderSettings { DtdProcessing = DtdProcessing.Ignore }))
            {
                document.Load(plainReader);
            }

            if (document.DocumentType != null)
            {
                document.RemoveChild(document.DocumentType);
            }

            document.InsertBefore(document.CreateDocumentType(document.DocumentElement!.Name, null, new Uri(Path.GetFullPath(dtdFile)).AbsoluteUri, null), document.DocumentElement);
            using var reader = XmlReader.Create(new StringReader(document.OuterXml), settings, new Uri(Path.GetFullPath(xmlFile)).AbsoluteUri);
            logger.LogDebug("Validating {file} against DTD {dtd}", xmlFile, dtdFile);
            while (reader.Read())
            {
            }
        }

        /// <summary>
        /// Validates an XML fragment (e.g. one node's OuterXml) against a document type declaration
        /// (<paramref name="doctype"/>, "&lt;!DOCTYPE ...&gt;"). Problems are passed to
        /// <paramref name="onError"/> as (context "line, column", message).
        /// </summary>
        public static void ValidateXmlFragment_DTD(ILogger logger, string xmlFile, string doctype, string fragmentXml, Action<string, string> onError)
        {
            var settings = new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, ValidationType = ValidationType.DTD, XmlResolver = new XmlUrlResolver() };
            settings.ValidationEventHandler += (_, e) => onError($"{e.Exception?.LineNumber}, {e.Exception?.LinePosition}", e.Message);
            using var reader = XmlReader.Create(new StringReader(doctype + fragmentXml), settings, new Uri(Path.GetFullPath(xmlFile)).AbsoluteUri);
            logger.LogDebug("Validating fragment of {file} against {doctype}", xmlFile, doctype);
            while (reader.Read())
            {
            }
        }

        /// <summary>
        /// Validates an XML fragment of <paramref name="document"/> against the given schema (or
        /// the document's xsi:schemaLocation schemas), with the namespaces in scope at the
        /// document root. A local copy of the W3C XML signature schema is added when it exists,
        /// since schemas import it.
        /// </summary>
        public static void ValidateXmlFragment_Schema(ILogger logger, string xmlFile, XmlDocument document, string fragmentXml, Action<string, string> onError,
            string schemaLocation, string schemaNamespace, string xmldsigSchemaPath)
        {
            var resolver = new XmlUrlResolver();
            var settings = new XmlReaderSettings { ValidationType = ValidationType.Schema, ConformanceLevel = ConformanceLevel.Fragment, XmlResolver = resolver, DtdProcessing = DtdProcessing.Ignore };
            settings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
            settings.Schemas.XmlResolver = resolver;
            if (File.Exists(xmldsigSchemaPath))
            {
                using var dsig = XmlReader.Create(xmldsigSchemaPath, new XmlReaderSettings { DtdProcessing = DtdProcessing.Parse, XmlResolver = resolver });
                settings.Schemas.Add(null, dsig);
            }

            foreach (var (ns, location) in GetSchemas(document, xmlFile, schemaLocation, schemaNamespace))
            {
                settings.Schemas.Add(ns, location);
            }

            settings.ValidationEventHandler += (_, e) => onError($"{e.Exception?.LineNumber}, {e.Exception?.LinePosition}", e.Message);

            var nsmgr = new XmlNamespaceManager(new NameTable());
            foreach (var (prefix, uri) in document.DocumentElement!.CreateNavigator()!.GetNamespacesInScope(XmlNamespaceScope.Local))
            {
                nsmgr.AddNamespace(prefix, uri);
            }

            using var reader = XmlReader.Create(new StringReader(fragmentXml), settings, new XmlParserContext(null, nsmgr, null, XmlSpace.None));
            logger.LogDebug("Validating fragment of {file} against schema", xmlFile);
            while (reader.Read())
            {
            }
        }

        private static void ValidateFile(ILogger logger, string xmlFile, Action<string, string, string> onError, XmlResolver resolver, string schemaLocation, string schemaNamespace)
        {
            var settings = new XmlReaderSettings { ValidationType = ValidationType.Schema, XmlResolver = resolver, DtdProcessing = DtdProcessing.Ignore };
            settings.Schemas.XmlResolver = resolver;
            settings.ValidationFlags |= XmlSchemaValidationFlags.ReportValidationWarnings;
            if (string.IsNullOrEmpty(schemaLocation))
            {
                settings.ValidationFlags |= XmlSchemaValidationFlags.ProcessSchemaLocation;
            }
            else
            {
                foreach (var (ns, location) in GetSchemas(null, xmlFile, schemaLocation, schemaNamespace))
                {
                    settings.Schemas.Add(ns, location);
                }
            }

            settings.ValidationEventHandler += (_, e) => onError(e.Exception?.LineNumber.ToString() ?? "0", e.Exception?.LinePosition.ToString() ?? "0", e.Message);
            logger.LogDebug("Validating {file} against schema {schema}", xmlFile, schemaLocation);
            using var reader = XmlReader.Create(xmlFile, settings);
            while (reader.Read())
            {
            }
        }

        /// <summary>
        /// The given schema (relative locations are taken from the XML file's folder) or the
        /// "namespace location" pairs of the document's xsi:schemaLocation.
        /// </summary>
        private static IEnumerable<(string Namespace, string Location)> GetSchemas(XmlDocument document, string xmlFile, string schemaLocation, string schemaNamespace)
        {
            var folder = Path.GetDirectoryName(Path.GetFullPath(xmlFile)) ?? string.Empty;
            string Locate(string location) => Uri.TryCreate(location, UriKind.Absolute, out _) ? location : Path.Combine(folder, location);

            if (!string.IsNullOrEmpty(schemaLocation))
            {
                return new[] { (string.IsNullOrEmpty(schemaNamespace) ? null : schemaNamespace, Locate(schemaLocation)) };
            }

            var pairs = (document?.DocumentElement?.GetAttribute("schemaLocation", XmlSchema.InstanceNamespace) ?? string.Empty)
                .Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            return Enumerable.Range(0, pairs.Length / 2).Select(i => (pairs[2 * i], Locate(pairs[2 * i + 1])));
        }

        private static int GetPosition(XmlElement element)
        {
            var position = 1;
            for (var sibling = element.PreviousSibling; sibling != null; sibling = sibling.PreviousSibling)
            {
                if (sibling is XmlElement && sibling.Name == element.Name)
                {
                    position++;
                }
            }

            return position;
        }

        /// <summary>
        /// Resolves external DTDs and schemas. URIs listed in the mapping file
        /// (&lt;mapping uri="..." path="..."/&gt; elements, paths relative to the mapping file) go to
        /// the local copy; with a cache folder, http(s) URIs are read from / downloaded into it; in
        /// offline mode any other http(s) URI is refused.
        /// </summary>
        private sealed class MappingXmlResolver : XmlUrlResolver
        {
            private static readonly HttpClient Http = new();
            private readonly Dictionary<string, string> _mappings = new(StringComparer.OrdinalIgnoreCase);
            private readonly bool _offline;
            private readonly string _cacheFolder;

            public MappingXmlResolver(string mappingFile, bool offline, string cacheFolder = null)
            {
                _offline = offline;
                _cacheFolder = cacheFolder;
                if (string.IsNullOrEmpty(mappingFile) || !File.Exists(mappingFile))
                {
                    return;
                }

                var mappingDocument = new XmlDocument { XmlResolver = null };
                mappingDocument.Load(mappingFile);
                foreach (XmlElement mapping in mappingDocument.SelectNodes("//mapping[@uri and @path]")!)
                {
                    _mappings[mapping.GetAttribute("uri")] = Path.Combine(Path.GetDirectoryName(Path.GetFullPath(mappingFile))!, mapping.GetAttribute("path"));
                }
            }

            public override object GetEntity(Uri absoluteUri, string role, Type ofObjectToReturn)
            {
                if (_mappings.TryGetValue(absoluteUri.AbsoluteUri, out var localPath))
                {
                    return File.OpenRead(localPath);
                }

                var isWeb = absoluteUri.Scheme is "http" or "https";
                if (isWeb && !string.IsNullOrEmpty(_cacheFolder))
                {
                    var cached = Path.Combine(_cacheFolder, absoluteUri.Host, absoluteUri.AbsolutePath.TrimStart('/').Replace('/', Path.DirectorySeparatorChar));
                    if (!File.Exists(cached))
                    {
                        Directory.CreateDirectory(Path.GetDirectoryName(cached)!);
                        File.WriteAllBytes(cached, Http.GetByteArrayAsync(absoluteUri).GetAwaiter().GetResult());
                    }

                    return File.OpenRead(cached);
                }

                if (isWeb && _offline)
                {
                    throw new XmlException($"Offline validation: '{absoluteUri}' is not mapped to a local file.");
                }

                return isWeb ? Http.GetStreamAsync(absoluteUri).GetAwaiter().GetResult() : base.GetEntity(absoluteUri, role, ofObjectToReturn);
            }
        }
    }
}
