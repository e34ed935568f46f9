/*
 * Keeps a database schema as an XML document, plus the SQL bodies of its functions, procedures,
 * triggers, type definitions and views in a dictionary keyed "Provider.Type.Name". A template is
 * built from a source XML file and .sql files on disk (LoadSrc), from an XmlSchemaSource run
 * through an embedded XSLT (FromXmlSource, FromSchema), or from a binary template file (Load). It
 * is written as a binary file (Save) or back into the source layout (SaveSrc), so Load/Save and
 * LoadSrc/SaveSrc are mirror pairs. ToXmlSource runs the reverse XSLT for one provider and
 * reattaches the code bodies as CDATA properties; Compile is LoadSrc followed by Save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using System.Xml.Xsl;
using System.Xml.XPath;

namespace Zalvavia.Data.Schema
{
    public class DbSchemaTemplate
    {
        /// <summary>
        /// Save writes these ASCII bytes at the start of the binary file, and Load reads the same
        /// number of bytes back and compares them.
        /// </summary>
        private const string MAGIC_STRING = "Zalvavia.Data.Schema.Template_V1.0";
        public const string FILE_EXTENSION = "DbSchemaTemplate";

        /// <summary>
        /// Returns a new array on each get; its order sets the order in which code objects are
        /// visited by ToXmlSource, FromXmlSource, LoadSrc and SaveSrc.
        /// </summary>
        private static DbSchemaObjectType[] CodeObjectTypes
        {
            get
            {
                return new DbSchemaObjectType[] {
                    DbSchemaObjectType.Function, 
                    DbSchemaObjectType.Procedure, 
                    DbSchemaObjectType.Trigger, 
                    DbSchemaObjectType.TypeDef, 
                    DbSchemaObjectType.View };
            }
        }

        public string Name
        {
            // Null when the root has no name attribute, because the XAttribute string conversion
            // yields null for a missing attribute.
            get { return (string)Schema.Root.Attribute("name"); }
        }

        public Version SchemaVersion
        {
            // Requires a root version attribute in Version format, for example "2.1.0"; a missing
            // or malformed value throws.
            get { return new Version((string)Schema.Root.Attribute("version")); }
        }

        public Version MigrateFromVersion
        {
            get {

                // Null when there is no upgrade attribute; otherwise it is parsed like
                // SchemaVersion.
                return (string)Schema.Root.Attribute("upgrade") == null ?
                                    null : new Version((string)Schema.Root.Attribute("upgrade")); }
        }

        /// <summary>
        /// The aliases attribute lists "Provider=Alias" pairs split by ';'. With
        /// "MsSql=abc;Oracle=xyz" and provider Oracle, the first entry that starts with "Oracle"
        /// gives "xyz"; if no entry matches, or the attribute is empty, the schema Name is
        /// returned.
        /// </summary>
        public string GetAlias(DbProvider provider)
        {
            string aliases = (string)Schema.Root.Attribute("aliases");

            if (string.IsNullOrEmpty(aliases))
                return Name;

            return aliases.Split(';').
                       Where(a => a.StartsWith(provider.ToString())).
                       Select(a => a.Split('=')[1]).
                       FirstOrDefault() ?? Name;
        }

        /// <summary>
        /// True when any datatypes/type element has a child named after the lowercased provider,
        /// e.g. "postgres"; these are the same elements GetDataTypeDdl reads.
        /// </summary>
        public bool SupportsProvider(DbProvider provider)
        {
            return Schema.XPathSelectElements("//datatypes/type/" + provider.ToString().ToLowerInvariant()).Any();
        }

        private XDocument Schema { get; }

        /// <summary>
        /// Maps GetResKey keys to raw SQL text. Values can be null when built by FromXmlSource, and
        /// Save skips those entries.
        /// </summary>
        private Dictionary<string, string> Code { get; }

        /// <summary>
        /// Protected, so outside callers get instances only through the static Load, LoadSrc and
        /// From methods.
        /// </summary>
        protected DbSchemaTemplate(XDocument schema, Dictionary<string, string> code)
        {
            Schema = schema;
            this.Code = code;
        }

        public XmlSchemaSource ToXmlSource(DbProvider provider)
        {
            // The resource name comes from the runtime type, so a derived class loads
            // "<DerivedName>ToXmlSource.xslt" rather than the base class's stylesheet.
            XslCompiledTransform toXml = LoadXslTransformation(this.GetType().Name + "ToXmlSource");

            XsltArgumentList argList = new XsltArgumentList();
            // The stylesheet reaches GetDataTypeDdl through the "xsl-extensions" namespace URI.
            argList.AddExtensionObject("xsl-extensions", new ToXmlSourceXslExtension(Schema));
            argList.AddParam("provider", string.Empty, provider.ToString());
            // The stylesheet receives the provider-specific alias, not necessarily Name.
            argList.AddParam("schemaname", string.Empty, this.GetAlias(provider));

            XDocument source;
            using (StringWriter writer = new StringWriter())
            {
                toXml.Transform(Schema.CreateNavigator(), argList, writer);
                source = XDocument.Parse(writer.ToString());
            }

            // The XSLT output holds no code bodies; this pass adds a "Code" property to each
            // object of a code type whose key is in Code. Objects without a matching key are left
            // without one.
            foreach (DbSchemaObjectType codeObjectType in CodeObjectTypes)
            {
                foreach (XElement obj in source.XPathSelectElements($"//object[@type='{codeObjectType}']"))
                {
                    string resKey = GetResKey(provider, codeObjectType, obj.Attribute("name").Value);

                    // After Load the dictionary uses the default case-sensitive comparer, unlike
                    // the OrdinalIgnoreCase one built by FromXmlSource and LoadSrc.
                    if (this.Code.ContainsKey(resKey))
                    {
                        obj.Add(new XElement("property",
                            new XAttribute("name", "Code"),
                            new XCData(this.Code[resKey])));
                    }
                }
            }

            return new XmlSchemaSource(provider, source);
        }

        /// <summary>
        /// Builds the same name that Save uses for a directory: "Core", 2.1.0 becomes
        /// "core.2.1.0.DbSchemaTemplate" under repositoryPath.
        /// </summary>
        public static DbSchemaTemplate Load(string repositoryPath, string schemaName, Version schemaVersion)
        {
            return DbSchemaTemplate.Load(Path.Combine(repositoryPath,
                string.Format("{0}.{1}.{2}", schemaName.ToLower(), schemaVersion, DbSchemaTemplate.FILE_EXTENSION)));
        }

        public static DbSchemaTemplate Load(string filename)
        {
            DbSchemaTemplate template = null;
            using (Stream stream = File.OpenRead(filename))
            {
                template = DbSchemaTemplate.Load(stream);
            }

            return template;
        }

        public static DbSchemaTemplate Load(Stream stream)
        {
            XDocument schema;
            Dictionary<string, string> code = new Dictionary<string, string>();

            ASCIIEncoding encoding = new ASCIIEncoding();

            byte[] magic = new byte[encoding.GetByteCount(DbSchemaTemplate.MAGIC_STRING)];
            // A stream shorter than the marker ends the load before any chunk is read.
            if (magic.Length != stream.Read(magic, 0, magic.Length))
                throw new EndOfStreamException();

            if (DbSchemaTemplate.MAGIC_STRING != encoding.GetString(magic))
                throw new Exception("Magic string mismatch.");

            // The chunk's data stream holds length-prefixed strings from BinaryWriter: the schema
            // XML first, then alternating key and code text.
            DbFileChunk chunk = DbFileChunk.Read(stream);

            BinaryReader reader = new BinaryReader(chunk.DataStream);

            schema = XDocument.Parse(reader.ReadString());

            // ItemCount includes the schema string, so the loop starts at 1. A schema plus three
            // code entries gives ItemCount 4 and three key/value pairs read.
            for (long i = 1; i < chunk.ItemCount; i++)
                code[reader.ReadString()] = reader.ReadString();

            return new DbSchemaTemplate(schema, code);
        }

        public void Save(string filename)
        {
            // A path without an extension is treated as a directory and gets the Load naming
            // scheme; a directory whose last segment contains a dot counts as having an extension
            // and is used as the file name.
            string outFile = string.IsNullOrEmpty(Path.GetExtension(filename)) ?
                             Path.Combine(filename, string.Format("{0}.{1}.{2}", Name.ToLower(), SchemaVersion, DbSchemaTemplate.FILE_EXTENSION)) :
                             filename;

            using (Stream stream = File.Create(outFile))
            {
                Save(stream);
            }
        }

        public void Save(Stream stream)
        {
            ASCIIEncoding encoding = new ASCIIEncoding();

            stream.Write(encoding.GetBytes(DbSchemaTemplate.MAGIC_STRING), 0, encoding.GetByteCount(DbSchemaTemplate.MAGIC_STRING));

            DbFileChunk chunk = DbFileChunk.Create();
            BinaryWriter writer = new BinaryWriter(chunk.DataStream);

            writer.Write(Schema.ToString());
            // The schema counts as the first item, matching the loop in Load that reads ItemCount
            // - 1 pairs.
            chunk.ItemCount++;

            foreach(string key in this.Code.Keys)
            {
                // Skipping nulls keeps ItemCount equal to the pairs actually written.
                if (this.Code[key] == null)
                    continue;
                writer.Write(key);
                writer.Write(this.Code[key]);
                chunk.ItemCount++;
            }

            chunk.Write(stream, true);
        }

        public static DbSchemaTemplate FromSchema(DbSchema schema, string alias = null)
        {
            // Converts the schema to its XML form first, then applies the same template
            // extraction.
            return DbSchemaTemplate.FromXmlSource(new XmlSchemaSource(schema), alias);
        }

        public static DbSchemaTemplate FromXmlSource(XmlSchemaSource source, string schemaName = null)
        {
            XDocument xmlsource = source.Xml;

            // Unlike ToXmlSource, the resource name is fixed to this class, so derived types share
            // one stylesheet.
            XslCompiledTransform fromSchema = LoadXslTransformation(typeof(DbSchemaTemplate).Name + "FromXmlSource");

            XsltArgumentList arguments = new XsltArgumentList();
            arguments.AddParam("provider", string.Empty, source.Provider.ToString());
            // A null schemaName reaches the stylesheet as an empty string.
            arguments.AddParam("schemaName", string.Empty, schemaName ?? string.Empty);

            XDocument schema;
            using (StringWriter writer = new StringWriter())
            {
                fromSchema.Transform(xmlsource.CreateNavigator(), arguments, writer);
                schema = XDocument.Parse(writer.ToString());
            }

            // Keys compare without regard to case, so names differing only in case share one
            // entry.
            var code = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            foreach (DbSchemaObjectType codeObjectType in CodeObjectTypes)
            {
                foreach (XElement obj in xmlsource.XPathSelectElements($"//object[@type='{codeObjectType}']"))
                {
                    string key = DbSchemaTemplate.GetResKey(source.Provider, codeObjectType, obj.Attribute("name").Value);

                    // An object with no Code property is stored with a null value, and Save then
                    // leaves that entry out of the file.
                    code[key] = obj.Elements("property").FirstOrDefault(e => e.Attribute("name")?.Value == "Code")?.Value;
                }
            }

            return new DbSchemaTemplate(schema, code);
        }

        /// <summary>
        /// Reads the source XML, then for each provider and code type reads the body of each
        /// matching element from "&lt;dir of
        /// filename&gt;/&lt;Provider&gt;/&lt;Type&gt;/&lt;name&gt;.sql". A missing .sql file makes
        /// File.ReadAllText throw.
        /// </summary>
        public static DbSchemaTemplate LoadSrc(string filename)
        {
            XDocument src = XDocument.Load(filename);

            Dictionary<string, string> code = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

            foreach (DbProvider provider in new DbProvider[] { DbProvider.MsSql, DbProvider.Oracle, DbProvider.Postgres })
            {
                foreach (DbSchemaObjectType codeObjectType in CodeObjectTypes)
                {
                    // Elements are found by the lowercased type name, e.g. "trigger". With no
                    // provider attribute an element counts for all three providers;
                    // provider="MsSql,Oracle" matches MsSql and Oracle by substring but not
                    // Postgres.
                    foreach (string name in src.Descendants(codeObjectType.ToString().ToLower()).
                        Where(e => (e.Attribute("provider")?.Value ?? provider.ToString()).IndexOf(provider.ToString(), StringComparison.OrdinalIgnoreCase) >= 0).
                        Select(e => (string)e.Attribute("name")))
                    {
                        // For Postgres, a procedure element is keyed and stored as a Function,
                        // e.g. "Postgres.Function.P1" read from Postgres/Function/P1.sql.
                        DbSchemaObjectType type = provider == DbProvider.Postgres && codeObjectType == DbSchemaObjectType.Procedure ? DbSchemaObjectType.Function : codeObjectType;

                        string key = DbSchemaTemplate.GetResKey(provider, type, name);
                        string resfile = DbSchemaTemplate.GetResFilename(Path.GetDirectoryName(filename), provider, type, name);

                        code[key] = File.ReadAllText(resfile);
                    }
                }
            }

            return new DbSchemaTemplate(src, code);
        }

        /// <summary>
        /// Writes the schema XML and then each code body with the same element filter, Postgres
        /// mapping and file layout that LoadSrc reads, so a saved tree loads back.
        /// </summary>
        public void SaveSrc(string filename, bool exportCode = true)
        {
            CreateDirectory(filename);
            Schema.Save(filename);

            // With exportCode false, only the XML file is written.
            if (!exportCode)
                return;

            foreach (DbProvider provider in new DbProvider[] { DbProvider.MsSql, DbProvider.Oracle, DbProvider.Postgres })
            {
                foreach (DbSchemaObjectType codeObjectType in CodeObjectTypes)
                {
                    foreach (string name in Schema.Descendants(codeObjectType.ToString().ToLower()).
                        Where(e => (((string)e.Attribute("provider")) ?? provider.ToString()).IndexOf(provider.ToString(), StringComparison.OrdinalIgnoreCase) >= 0).
                        Select(e => (string)e.Attribute("name")))
                    {
                        DbSchemaObjectType type = provider == DbProvider.Postgres && codeObjectType == DbSchemaObjectType.Procedure ? DbSchemaObjectType.Function : codeObjectType;

                        string key = DbSchemaTemplate.GetResKey(provider, type, name);
                        string resfile = DbSchemaTemplate.GetResFilename(Path.GetDirectoryName(filename), provider, type, name);

                        CreateDirectory(resfile);
                        // Throws if the key is missing from Code.
                        File.WriteAllText(resfile, this.Code[key]);
                    }
                }
            }
        }

        #region Helpers

        /// <summary>
        /// For Oracle, View, "V_X" the key is "Oracle.View.V_X".
        /// </summary>
        private static string GetResKey(DbProvider provider, DbSchemaObjectType objectType, string name)
        {
            return $"{provider}.{objectType}.{name}";
        }

        private static string GetResFilename(string path, DbProvider provider, DbSchemaObjectType objectType, string name)
        {
            // The same inputs give "<path>/Oracle/View/V_X.sql".
            return Path.Combine(path, provider.ToString(), objectType.ToString(), name + ".sql");
        }

        private static void CreateDirectory(string filename)
        {
            // A bare file name has no directory part, and then nothing is created.
            string dir = Path.GetDirectoryName(filename);

            if (!string.IsNullOrEmpty(dir) && !Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
        }

        private static XslCompiledTransform LoadXslTransformation(string name)
        {
            XslCompiledTransform transform = new XslCompiledTransform();
            // Resources are looked up in DbSchemaTemplate's namespace, for example
            // "Zalvavia.Data.Schema.DbSchemaTemplateToXmlSource.xslt".
            using (Stream stream = typeof(DbSchemaTemplate).Assembly.GetManifestResourceStream(typeof(DbSchemaTemplate), name + ".xslt"))
            using (XmlReader reader = XmlReader.Create(stream))
            {
                transform.Load(reader);
            }

            return transform;
        }

        #endregion

        /// <summary>
        /// Turns a source XML tree into a binary template; dstPath may be a directory, in which
        /// case Save picks the file name.
        /// </summary>
        public static DbSchemaTemplate Compile(string srcFile, string dstPath)
        {
            DbSchemaTemplate sourceTemplate = LoadSrc(srcFile);

            sourceTemplate.Save(dstPath);

            return sourceTemplate;
        }

        #region Xsl extension objects

        /// <summary>
        /// Exposed to the ToXmlSource stylesheet so it can resolve data type references against the
        /// template's own datatypes section.
        /// </summary>
        class ToXmlSourceXslExtension
        {
            private readonly XDocument _schema;

            public ToXmlSourceXslExtension(XDocument schema)
            {
                this._schema = schema;
            }

            public string GetDataTypeDdl(string provider, string typeRef, string length)
            {
                // Looks up, relative to the root, the child named after the lowercased provider
                // under the type whose name attribute equals typeRef.
                string query = "datatypes/type[@name = '" + typeRef + "']/" + provider.ToLower();
                var elem = _schema.Root.XPathSelectElement(query);

                if (elem == null)
                {
                    throw new Exception($"Could not find data type definition '{typeRef}' for provider '{provider}'");
                }

                // The element text is a format string: "varchar({0})" with length "50" gives
                // "varchar(50)"; an empty length returns the text unchanged.
                return string.IsNullOrEmpty(length) ? elem.Value : string.Format(elem.Value, length);
            }
        }

        #endregion

    }
}
