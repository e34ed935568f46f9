/*
 * Represents a database schema as an abstract, provider-specific object tree and turns it into SQL
 * create, migration and purge scripts. A schema is built in one of three ways: from a live
 * database through the nested dictionary source, from a template's XML source, or from a binary
 * stream. A loaded schema is also a source itself. Every Create overload ends in
 * Create(IDbSchemaSource), which initializes properties, then children, then calls
 * AfterInitialize. Script generation first yields ordered StatementBlocks of StatementSets.
 * GetScriptBody then renders them with optional snippets, and the public script methods wrap that
 * body in header, prolog and epilog text.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Data;
using System.Configuration;
using System.Reflection;
using System.Collections;
using System.Resources;
using System.Diagnostics.CodeAnalysis;
using Zalvavia.Data.Schema;

namespace Zalvavia.Data.Schema
{
    /// <summary>
    /// Root of the object tree; concrete subclasses come from CreateObject for a provider. The
    /// constructor makes the schema its own Schema, so child objects reach the root through that
    /// link.
    /// </summary>
    [ObjectType(DbSchemaObjectType.Schema)]
    public abstract class DbSchema : DbSchemaBase, IDbSchemaSource
    {
        #region Schema source providers

        /// <summary>
        /// Reads catalog metadata from a live database by running every SQL resource the provider
        /// assembly ships for dictionary reading. Each result is kept as a table named after an
        /// object type, and definitions are later answered by filtering those tables on
        /// QualifiedParent.
        /// </summary>
        protected class DbDictionarySource : IDbSchemaSource
        {
            public DbProvider Provider { get; private set; }
            /// <summary>
            /// Holds one table per resource, named by the resource suffix. Besides object-type
            /// tables it may hold companion tables ending in "_Expression" or "_Code", which
            /// GetObjectDefinitions merges into rows.
            /// </summary>
            DataSet Data { get; set; }
            /// <summary>
            /// The single definition returned for the Schema object type; it holds Name and, when
            /// specifics were given, SchemaVersion.
            /// </summary>
            Dictionary<string, object> SchemaDef { get; set; }

            public DbDictionarySource(ConnectionStringSettings css, string name, IDbSchemaSpecifics specifics)
            {
                DbExtProviderFactory factory = DbExtProviderFactories.GetFactory(css.ProviderName);
                // The name is normalized by the provider before it is stored and substituted into
                // the queries, so the schema definition and the catalog queries use the same form
                // of the name.
                name = factory.Sql.ToEntity(name);
                Provider = factory.Provider;

                SchemaDef = new Dictionary<string, object>();
                SchemaDef["Name"] = name;
                if (specifics != null)
                    SchemaDef["SchemaVersion"] = specifics.ReadVersionFromDb(css, name);

                // Resource prefix: the factories' namespace, then ".Providers.", the provider enum
                // name and ".Schema.DictionarySql.". Only resources starting with it and ending in
                // ".sql" are run.
                string sqlNamespace = typeof(DbExtProviderFactories).Namespace +
                    ".Providers." + Provider.ToString() + ".Schema.DictionarySql.";

                Data = new DataSet();
                // Makes string comparisons in the Select filters below ignore case, so
                // QualifiedParent and QualifiedName values match whatever casing the caller
                // passes.
                Data.CaseSensitive = false;
                // Resources are read from the assembly that defines the factory's concrete type,
                // so each provider supplies its own queries.
                System.Reflection.Assembly asm = factory.GetType().Assembly;

                // read dictionary source SQLs from assemby
                foreach (string rn in asm.GetManifestResourceNames().Where(n => n.StartsWith(sqlNamespace) && n.EndsWith(".sql")))
                {
                    // Strips the prefix and the ".sql" suffix. For example, prefix + "Index.sql"
                    // gives table name "Index", and prefix + "Index_Code.sql" gives "Index_Code".
                    string objectType = rn.Substring(sqlNamespace.Length, rn.Length - (sqlNamespace.Length + ".sql".Length));
                    string sql;

                    using (Stream s = asm.GetManifestResourceStream(rn))
                    using (TextReader r = new StreamReader(s))
                        sql = string.Format(r.ReadToEnd(), name);

                    bool ignoreErrors = false;
                    // A leading marker makes a failing query non-fatal. Its table is then simply
                    // absent, and GetObjectDefinitions yields nothing for that object type.
                    if (sql.StartsWith("--IGNORE_ERRORS"))
                    {
                        sql = sql.Substring("--IGNORE_ERRORS".Length);
                        ignoreErrors = true;
                    }

                    // A separate connector is opened and disposed for each resource query.
                    using (DbConnector con = new DbConnector(css))
                    {
                        try
                        {
                            // Copy gives an independent table that can be renamed and added to
                            // Data wherever the connector's table came from. The explicit
                            // CaseSensitive keeps this table's filters case-insensitive like the
                            // DataSet's.
                            var dt = con.GetDataTable(sql).Copy();
                            dt.TableName = objectType;
                            dt.CaseSensitive = false;
                            Data.Tables.Add(dt);
                        }
                        catch
                        {
                            if (!ignoreErrors)
                                throw;
                        }
                    }
                }
            }

            /// <summary>
            /// Answers a definition request. For Schema it yields only SchemaDef. For other types
            /// it yields one case-insensitive dictionary per row whose QualifiedParent matches,
            /// with DBNull turned into null. The first column of each result is left out of the
            /// dictionary.
            /// </summary>
            public IEnumerable<Dictionary<string, object>> GetObjectDefinitions(DbSchemaObjectType objectType, string qualifiedParent)
            {
                if (objectType == DbSchemaObjectType.Schema)
                {
                    yield return SchemaDef;
                    yield break;
                }

                // A type without a table, because no resource existed or its ignored query failed,
                // yields no definitions.
                if (!Data.Tables.Contains(objectType.ToString()))
                    yield break;

                DataTable table = Data.Tables[objectType.ToString()];
                // Selects the rows of the children directly under the given dotted parent name,
                // for example "S.T" for the objects belonging to table T of schema S.
                DataRow[] rows = table.Select(string.Format("QualifiedParent = '{0}'", qualifiedParent));

                foreach (var row in rows)
                {
                    // The dictionary is built from every column except the first, keyed
                    // case-insensitively so later lookups such as "Name" and "Ordinal" match
                    // regardless of the query's column casing.
                    var definition = table.Columns.Cast<DataColumn>().Skip(1).ToDictionary(
                        c => c.ColumnName,
                        c => !(row[c] is DBNull) ? row[c] : null, StringComparer.OrdinalIgnoreCase);

                    // Index columns can be renamed from an "IndexColumn_Expression" table, matched
                    // by parent and Ordinal, so the IndexColumn result needs an Ordinal column.
                    // Only an exact single match replaces Name, using that row's second column.
                    // Zero or several matches keep the original name.
                    if (objectType == DbSchemaObjectType.IndexColumn &&
                        Data.Tables.Contains(objectType.ToString() + "_Expression"))
                    {
                        DataRow[] nameRows = Data.Tables[objectType.ToString() + "_Expression"].Select(string.Format("QualifiedParent = '{0}' and Ordinal = {1}",
                            qualifiedParent, definition["Ordinal"]));
                        if (nameRows.Length == 1)
                            definition["Name"] = nameRows[0][1];
                    }

                    // When a "<Type>_Code" table exists, every row whose QualifiedName equals
                    // parent + "." + Name adds its second column to Code, in the order Select
                    // returns them. No matching rows gives an empty string, not null. A null Name
                    // yields the key "parent.".
                    if (Data.Tables.Contains(objectType.ToString() + "_Code"))
                    {
                        var codeTable = Data.Tables[objectType.ToString() + "_Code"];
                        string qName = qualifiedParent + "." + definition["Name"]?.ToString();
                        StringBuilder code = new StringBuilder();
                        foreach (var codeRow in codeTable.Select(string.Format("QualifiedName = '{0}'", qName)))
                            code.Append(codeRow[1]);

                        definition["Code"] = code.ToString();
                    }

                    yield return definition;
                }
            }
        }

        #endregion

        #region Static factory methods

        /// <summary>
        /// Wraps the connection string in settings with the fixed name "x" and the provider enum
        /// name as provider name. GetFactory must therefore resolve that enum name.
        /// </summary>
        public static DbSchema Create(DbProvider provider, string connectionString, string name, IDbSchemaSpecifics specifics)
        {
            return Create(new ConnectionStringSettings("x", connectionString, provider.ToString()), name, specifics);
        }


        /// <summary>
        /// Loads a schema from a live database. The same specifics object is used to read the
        /// version and later for script headers, version checks and extra statements.
        /// </summary>
        public static DbSchema Create(ConnectionStringSettings css, string name, IDbSchemaSpecifics specifics)
        {
            var schema = Create(new DbDictionarySource(css, name, specifics));
            schema.SchemaSpecifics = specifics;
            return schema;
        }


        /// <summary>
        /// Builds the schema from a template rendered as an XML source for the given provider, then
        /// attaches the specifics for scripting.
        /// </summary>
        public static DbSchema Create(DbSchemaTemplate template, DbProvider provider, IDbSchemaSpecifics specifics)
        {
            var schema = Create(template.ToXmlSource(provider));
            schema.SchemaSpecifics = specifics;
            return schema;
        }


        /// <summary>
        /// Order matters: properties, including Name, are set first; children then read their
        /// definitions from the source, and AfterInitialize runs on the full tree. First() throws
        /// if the source yields no schema definition.
        /// </summary>
        public static DbSchema Create(IDbSchemaSource source)
        {
            DbSchema schema = (DbSchema)CreateObject(source.Provider, DbSchemaObjectType.Schema);
            schema.Properties.Initialize(source.GetObjectDefinitions(DbSchemaObjectType.Schema, null).First());
            schema.Children.Initialize(source);
            schema.AfterInitialize();
            return schema;
        }


        /// <summary>
        /// Keeps only child differences whose operation is not None. Returns null when no such
        /// child and no property difference remain, for example when every child is unchanged and
        /// the properties are equal.
        /// </summary>
        public DbSchemaDiff GetRelaxedDiff(DbSchema other)
        {
            DbSchemaDiff diff = GetDiff(other);
            if (diff == null)
                return null;

            diff.Children = diff.Children.Where(o => o.Operation != DbOperation.None).ToList();
            if (diff.Children.Count == 0 && diff.Properties.Count == 0)
                return null;

            return diff;
        }


        #endregion

        #region Schema source

        /// <summary>
        /// A loaded schema is a source itself (e.g. to copy it): yields the properties of the
        /// objects of the type under the object whose dotted qualified name is given.
        /// </summary>
        public IEnumerable<Dictionary<string, object>> GetObjectDefinitions(DbSchemaObjectType objectType, string qualifiedParent)
        {
            // For Schema the result is this schema's own properties, turned into a definition the
            // same way as every child.
            if (objectType == DbSchemaObjectType.Schema)
                return new[] { ToDefinition(this) };

            // Searches the whole tree for the exact qualified name using ordinal, case-sensitive
            // ==. Names start at the schema's Name, for example "S", "S.T", "S.T.I". An unknown
            // parent, or a type the parent does not hold, yields an empty sequence.
            var parent = WithDescendants(Name, this).FirstOrDefault(o => o.Item1 == qualifiedParent)?.Item2;
            if (parent == null || !parent.Children.ObjectTypes.Contains(objectType))
                return Enumerable.Empty<Dictionary<string, object>>();
            return parent.Children[objectType].Select(ToDefinition);
        }

        private static IEnumerable<Tuple<string, DbSchemaBase>> WithDescendants(string qualifiedName, DbSchemaBase obj)
        {
            return new[] { Tuple.Create(qualifiedName, obj) }.Concat(obj.Children.SelectMany(c => WithDescendants(qualifiedName + "." + c.Name, c)));
        }

        // SchemaVersionString only mirrors SchemaVersion (and fails while it is null).
        private static Dictionary<string, object> ToDefinition(DbSchemaBase obj)
        {
            return obj.Properties.Names.Where(n => n != nameof(SchemaVersionString)).ToDictionary(n => n, n => obj.Properties[n]);
        }

        #endregion

        #region Serialization

        /// <summary>
        /// Writes the provider as an int, then properties, then children; Deserialize reads back in
        /// the same order. The writer is not disposed, so the caller's stream stays open.
        /// </summary>
        public void Serialize(Stream stream)
        {
            BinaryWriter writer = new BinaryWriter(stream);
            writer.Write((int)Provider);
            Properties.Serialize(writer);
            Children.Serialize(writer);
        }

        public static DbSchema Deserialize(Stream stream)
        {
            BinaryReader reader = new BinaryReader(stream);
            // The provider read first selects the concrete subclass. Unlike Create, this path does
            // not call AfterInitialize and leaves SchemaSpecifics unset.
            DbSchema schema = (DbSchema)CreateObject((DbProvider)reader.ReadInt32(), DbSchemaObjectType.Schema);
            schema.Properties.Initialize(ObjectProperties.Deserialize(reader));
            schema.Children.Deserialize(reader);
            return schema;
        }

        #endregion

        /// <summary>
        /// Creates a throwaway schema of the provider's subclass with only Name set, just to ask it
        /// for the provider's schema-creation SQL.
        /// </summary>
        public static string GetCreateSql(DbProvider provider, string name)
        {
            DbSchema dbSchema = (DbSchema)CreateObject(provider, DbSchemaObjectType.Schema);
            dbSchema.Name = name;
            return dbSchema.TryCreateSchemaSql;
        }

        #region Instance properties

        [ObjectType(DbSchemaObjectType.Table)]
        public Dictionary<string, DbSchemaTable> Tables { get; protected set; }

        [ObjectType(DbSchemaObjectType.Function)]
        public Dictionary<string, DbSchemaCodeObject> Functions { get; protected set; }

        [ObjectType(DbSchemaObjectType.Procedure)]
        public Dictionary<string, DbSchemaCodeObject> Procedures { get; protected set; }

        /// <summary>
        /// EXCEPTION: triggers have a more distributed pathare of sub-objects because triggers can be
        /// scripted creation table level. This enables a more organized way to create a schema. Therefore
        /// Triggers index at schema level is not populated but links in the collection.
        /// </summary>
        public Dictionary<string, DbSchemaCodeObject> Triggers
        {
            // Builds a new dictionary from all tables' triggers on every access, keyed
            // case-insensitively. Changes to the returned dictionary do not reach the tables. Two
            // tables holding triggers with the same name make ToDictionary throw
            // ArgumentException.
            get { return Tables.Values.SelectMany(t => t.Triggers.Values).ToDictionary(t => t.Name, StringComparer.InvariantCultureIgnoreCase); }
        }

        [ObjectType(DbSchemaObjectType.View)]
        public Dictionary<string, DbSchemaCodeObject> Views { get; protected set; }

        public abstract string TryCreateSchemaSql { get; }

        public bool IsUtcVersion
        {
            // True from version 23.2 on. For example, 23.1 gives false, while 23.2 and 24.0 give
            // true. A null SchemaVersion throws NullReferenceException.
            get { return Schema.SchemaVersion.Major > 23 || (Schema.SchemaVersion.Major == 23 && Schema.SchemaVersion.Minor >= 2); }
        }

        public bool ScriptIncludeCodeComments { get; set; }

        public bool ScriptGenerateSectionComments { get; set; }

        public bool ScriptGenerateSummary { get; set; }

        public DbSqlDialect SqlDialect
        {
            // A new dialect object is created on every access, based on the schema's provider.
            get { return DbSqlDialect.Create(Provider); }
        }

        public IDbSchemaSpecifics SchemaSpecifics { get; set; }

        [ObjectProperty]
        public Version SchemaVersion { get; set; }

        [ObjectProperty(false)]
        public string SchemaVersionString
        {
            get { return SchemaVersion.ToString(); }
            // Parsing follows System.Version, so the text needs two to four dot-separated numbers;
            // anything else throws.
            set { SchemaVersion = new Version(value); }
        }

        #endregion

        #region Instance constructors

        /// <summary>
        /// Script options start switched off, and all four collections compare names with ordinal
        /// case-insensitivity, so "Orders" and "ORDERS" are one key.
        /// </summary>
        protected DbSchema()
        {
            Parent = null;
            Schema = this;

            ScriptIncludeCodeComments = false;
            ScriptGenerateSectionComments = false;
            ScriptGenerateSummary = false;

            Tables = new Dictionary<string, DbSchemaTable>(StringComparer.OrdinalIgnoreCase);
            Functions = new Dictionary<string, DbSchemaCodeObject>(StringComparer.OrdinalIgnoreCase);
            Procedures = new Dictionary<string, DbSchemaCodeObject>(StringComparer.OrdinalIgnoreCase);
            Views = new Dictionary<string, DbSchemaCodeObject>(StringComparer.OrdinalIgnoreCase);
        }

        #endregion

        /// <summary>
        /// Only Name changes; children keep their names. The qualified names built by
        /// WithDescendants start from the new name afterwards.
        /// </summary>
        public void Rename(string newName)
        {
            Name = newName;
        }

        /// <summary>
        /// Get the create database script.
        /// </summary>
        /// <returns>Create database script</returns>
        public string GetCreateScript()
        {
            return GetCreateScript(DbSchemaObjectType.All);
        }


        /// <summary>
        /// A block is kept when its ObjectType shares any bit with the filter. For example, filter
        /// Table keeps only table blocks. The header, TryCreateSchemaSql and its batch separator,
        /// prolog and epilog are written whatever the filter. The revision flag from the body is
        /// not returned.
        /// </summary>
        public string GetCreateScript(DbSchemaObjectType filter)
        {
            StringBuilder sb = new StringBuilder();
            List<StatementBlock> blocks = GetCreateStatementBlocks().Where(b => (b.ObjectType & filter) > 0).ToList();

            // Zalvavia Header
            sb.AppendLine("-- " + new string('=', 80));
            sb.AppendLine("--");

            if (SchemaSpecifics != null) sb.AppendLine("-- " + SchemaSpecifics.GetScriptHeadline());

            // Database Header
            sb.AppendLine("-- Database schema creation script");
            sb.AppendLine("--");
            sb.AppendLine("-- RDBMS provider  : " + Provider.ToString());
            sb.AppendLine("-- Schema name     : " + Name);
            // The null-conditional call prints an empty version when SchemaVersion is null, so
            // create scripts work without a version.
            sb.AppendLine("-- Schema version  : " + SchemaVersion?.ToString());
            // The filter line appears only for partial scripts, so a full script's header shows no
            // filter.
            if (filter != DbSchemaObjectType.All) sb.AppendLine("-- Script filter   : " + filter.ToString());
            sb.AppendLine("-- Script created  : " + DateTime.Now.ToString());
            sb.AppendLine("--");

            if (ScriptGenerateSummary) sb.Append(GetScriptSummary(blocks));
            sb.AppendLine("--");
            sb.AppendLine("-- " + new string('=', 80));
            sb.AppendLine();

            sb.Append(GetScriptProlog());

            sb.AppendLine();

            sb.Append(TryCreateSchemaSql);
            sb.AppendLine(SqlDialect.BatchSeparator);
            sb.AppendLine();

            sb.Append(GetScriptBody(blocks, out bool needsRevision));

            sb.AppendLine();

            sb.Append(GetScriptEpilog());

            sb.AppendLine();

            return sb.ToString();
        }


        /// <summary>
        /// Layout: header with both versions, specifics header, optional summary, prolog, specifics
        /// version check, body, epilog, specifics version update. Both schemas need a non-null
        /// SchemaVersion, or the header lines throw NullReferenceException. needsRevision and
        /// snippet handling come from GetScriptBody.
        /// </summary>
        public virtual string GetMigrationScript(DbSchema oldSchema, out bool needsRevision, IEnumerable<DbScriptSnippet> snippets = null)
        {
            StringBuilder sb = new StringBuilder();
            // Blocks without statement sets are dropped before summary and body. Sets without
            // statements are skipped later in GetScriptBody.
            List<StatementBlock> blocks = GetMigrationStatementBlocks(oldSchema).Where(b => b.StatementSets.Count() > 0).ToList();

            // Zalvavia Header
            sb.AppendLine("-- " + new string('=', 80));
            sb.AppendLine("--");

            if (SchemaSpecifics != null) sb.AppendLine("-- " + SchemaSpecifics.GetScriptHeadline());

            // Database Header
            sb.AppendLine("-- Database schema migration script");
            sb.AppendLine("--");
            sb.AppendLine("-- RDBMS provider  : " + Provider.ToString());
            sb.AppendLine("-- Schema name     : " + Name);
            sb.AppendLine("-- Target version  : " + SchemaVersion.ToString());
            sb.AppendLine("-- Source version  : " + oldSchema.SchemaVersion.ToString());
            sb.AppendLine("-- Script created  : " + DateTime.Now.ToString());
            sb.AppendLine("--");

            if (SchemaSpecifics != null) sb.Append(SchemaSpecifics.GetMigrationScriptHeader(Provider) ?? string.Empty);
            if (ScriptGenerateSummary) sb.Append(GetScriptSummary(blocks));
            sb.AppendLine("--");
            sb.AppendLine("-- " + new string('=', 80));
            sb.AppendLine();

            sb.Append(GetScriptProlog());
            // The version check is placed after the prolog and before the body, so it comes ahead
            // of every change statement. The version update follows the epilog.
            if (SchemaSpecifics != null) sb.AppendLine(SchemaSpecifics.GetMigrationScriptVersionCheck(Provider, Name, oldSchema.SchemaVersion, SchemaVersion));

            sb.Append(GetScriptBody(blocks, out needsRevision, snippets));

            sb.Append(GetScriptEpilog());
            if (SchemaSpecifics != null) sb.AppendLine(SchemaSpecifics.GetMigrationScriptVersionUpdate(Provider, Name, SchemaVersion));

            return sb.ToString();
        }


        /// <summary>
        /// Hook for subclasses to add provider text before the body; it is empty by default.
        /// </summary>
        protected virtual string GetScriptProlog()
        {
            return string.Empty;
        }


        /// <summary>
        /// Hook for subclasses to add provider text after the body; it is empty by default.
        /// </summary>
        protected virtual string GetScriptEpilog()
        {
            return string.Empty;
        }


        /// <summary>
        /// Adds the operation summary heading, then the summary of every block that produces one.
        /// Drop-on-alter blocks and blocks without sets produce none.
        /// </summary>
        protected string GetScriptSummary(IEnumerable<StatementBlock> blocks)
        {
            var sb = new StringBuilder();

            sb.AppendLine("-- " + new string('=', 80));
            sb.AppendLine("-- Operation summary");
            sb.AppendLine("-- " + new string('-', 80));

            sb.Append(string.Join(string.Empty, blocks.Where(b => b.ScriptSummary != null).Select(b => b.ScriptSummary).ToArray()));

            return sb.ToString();
        }
        
        /// <summary>
        /// Renders blocks as script text. Untagged Before snippets come first. Each non-empty set
        /// gets a tag "Operation ObjectType ObjectName". Before snippets for that tag are written,
        /// then Replace snippets instead of the statements, or else the statements themselves, then
        /// After snippets. Untagged After snippets close the body.
        /// </summary>
        protected string GetScriptBody(IEnumerable<StatementBlock> blocks, out bool needsRevision, IEnumerable<DbScriptSnippet> snippets = null)
        {
            // A null snippet list becomes empty. ToList prevents the caller's sequence from being
            // enumerated again by each of the many queries below.
            var scriptSnippets = snippets?.ToList() ?? new List<DbScriptSnippet>();

            StringBuilder script = new StringBuilder();
            var tags = new HashSet<string>();
            scriptSnippets.Where(s => s.InsertionMode == DbSnippetInsertionMode.Before && string.IsNullOrEmpty(s.InsertionTag)).ToList()
                .ForEach(snippet => snippet.Lines.ForEach(line => script.AppendLine(line)));

            needsRevision = false;

            foreach (var block in blocks.Where(b => b.Statements.Any()))
            {
                if (ScriptGenerateSectionComments)
                    script.Append(block.ScriptSectionHeader);

                foreach (var statementSet in block.StatementSets.Where(s => s.Statements.Any()))
                {
                    // Example tag: "Create Table ORDERS". Index and primary key sets carry
                    // "Table.Name", so their tags look like "Create Index ORDERS.IX_DATE". Snippet
                    // tags must use the same form.
                    string insertionTag = $"{block.Operation} {block.ObjectType} {statementSet.ObjectName}";

                    tags.Add(insertionTag);

                    foreach (var beforeSnippet in scriptSnippets.Where(s => string.Equals(s.InsertionTag, insertionTag, StringComparison.OrdinalIgnoreCase) &&
                                                                            s.InsertionMode == DbSnippetInsertionMode.Before))
                    {
                        beforeSnippet.Lines.ForEach(statement => script.AppendLine(statement));
                    }

                    // When any Replace snippet matches, all matching Replace snippets are written
                    // and the set's own statements are skipped. That set's NeedsRevision is then
                    // not consulted.
                    if (scriptSnippets.Any(s => string.Equals(s.InsertionTag, insertionTag, StringComparison.OrdinalIgnoreCase) &&
                                                s.InsertionMode == DbSnippetInsertionMode.Replace))
                    {
                        foreach (var replaceSnippet in scriptSnippets.Where(s => string.Equals(s.InsertionTag, insertionTag, StringComparison.OrdinalIgnoreCase) &&
                                                s.InsertionMode == DbSnippetInsertionMode.Replace))
                        {
                            replaceSnippet.Lines.ForEach(statement => script.AppendLine(statement));
                        }
                    }
                    else
                    {
                        foreach (string statement in statementSet.Statements)
                        {
                            // A marker line naming the tag precedes each statement in the script.
                            script.AppendLine($"---> STATEMENT: {insertionTag}");
                            // Normalizes line endings to CRLF: every CR is removed, then every LF
                            // becomes CRLF. For example, "a\r\nb" becomes "a\nb" and then
                            // "a\r\nb", and a lone "\r" simply disappears.
                            script.AppendLine(statement.Replace("\r", "").Replace("\n", "\r\n"));
                            script.AppendLine(SqlDialect.BatchSeparator);
                            script.AppendLine();
                        }

                        // The flag turns true once any rendered set contains the revision marker,
                        // and it stays true.
                        if (statementSet.NeedsRevision)
                            needsRevision = true;
                    }

                    foreach (var afterSnippet in scriptSnippets.Where(s => string.Equals(s.InsertionTag, insertionTag, StringComparison.OrdinalIgnoreCase) &&
                                                                            s.InsertionMode == DbSnippetInsertionMode.After))
                    {
                        afterSnippet.Lines.ForEach(statement => script.AppendLine(statement));
                    }
                }
            }

            scriptSnippets.Where(s => s.InsertionMode == DbSnippetInsertionMode.After && string.IsNullOrEmpty(s.InsertionTag)).ToList()
                .ForEach(snippet => snippet.Lines.ForEach(line => script.AppendLine(line)));

            // Checked only after the whole body is built: every tagged snippet must match a tag
            // produced above, compared case-insensitively. Otherwise KeyNotFoundException is
            // thrown and no script is returned.
            if (!scriptSnippets.All(s => string.IsNullOrEmpty(s.InsertionTag) || tags.Contains(s.InsertionTag, StringComparer.OrdinalIgnoreCase)))
                throw new KeyNotFoundException("Some InsertionTags from the snippets are missing from the tags in the script.");

            return script.ToString();
        }


        /// <summary>
        /// Get the create SQL statements to create the schema.
        /// </summary>
        /// <returns>Create SQL statements</returns>
        public IEnumerable<string> GetCreateSql()
        {
            return GetCreateSql(DbSchemaObjectType.All);
        }
        
        public IEnumerable<string> GetCreateSql(DbSchemaObjectType filter)
        {
            return GetCreateStatementBlocks(filter).SelectMany(b => b.Statements);
        }

        /// <summary>
        /// Get the create SQL statements to modify the database to the schema
        /// definition using the original schema as a reference.
        /// </summary>
        /// <param name="oldSchema">Old schema to be used for the reference</param>
        /// <param name="needsRevision">Revision required flag</param>
        /// <returns>Create SQL statements</returns>
        public IEnumerable<string> GetMigrationSql(DbSchema oldSchema, out bool needsRevision)
        {
            // Same blocks as GetMigrationScript, but it returns only raw statements. Snippets,
            // specifics headers, version check and version update are not included here.
            List<StatementBlock> blocks = GetMigrationStatementBlocks(oldSchema).Where(b => b.StatementSets.Count() > 0).ToList();
            // Set when any kept block holds a statement with the revision marker.
            needsRevision = blocks.Count(b => b.NeedsRevision) > 0;
            return blocks.SelectMany(b => b.Statements);
        }

        /// <summary>
        /// Get the drop SQL statements to drop the schema
        /// </summary>
        public IEnumerable<string> GetPurgeSql()
        {
            // Statements follow the block order of GetPurgeStatementBlocks, unfiltered.
            return GetPurgeStatementBlocks().SelectMany(b => b.Statements);
        }




        /// <summary>
        /// Groups the statement sets of one operation on one object type. StatementSets is usually
        /// a deferred LINQ query, so each access to Statements, NeedsRevision or ScriptSummary
        /// re-runs the DDL generation behind it.
        /// </summary>
        public class StatementBlock
        {
            public DbSchemaObjectType ObjectType;
            public DbOperation Operation;
            public IEnumerable<StatementSet> StatementSets;

            public bool NeedsRevision
            {
                // True when at least one set contains a statement with the revision marker.
                get { return StatementSets.Where(s => s.NeedsRevision).Count() > 0; }
            }

            public IEnumerable<string> Statements
            {
                get { return StatementSets.SelectMany(s => s.Statements); }
            }

            public string ScriptSummary
            {
                get
                {
                    // Drop-on-alter blocks produce no summary.
                    if (Operation == DbOperation.Alter_Drop)
                        return null;

                    if (StatementSets.Count() == 0)
                        return null;

                    // Recreate is reported as a plain Alter. For example, three created tables
                    // give "-- Create Table(s): 3 items" followed by one "-->" line per object.
                    var actualOp = (Operation == DbOperation.Alter_Recreate ? DbOperation.Alter : Operation);

                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine("--");
                    sb.AppendFormat("-- {0} {1}(s): {2} items\r\n", actualOp, ObjectType, StatementSets.Count());
                    sb.AppendLine(string.Join(Environment.NewLine, StatementSets.Select(s => "--  -> " + s.ObjectName).ToArray()));

                    return sb.ToString();
                }
            }

            /// <summary>
            /// Section banner with the raw operation and object type, written only when
            /// ScriptGenerateSectionComments is on.
            /// </summary>
            public string ScriptSectionHeader
            {
                get
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendLine();
                    sb.AppendLine();
                    sb.AppendLine("-- " + new string('=', 80));
                    sb.AppendLine("--");
                    sb.AppendFormat("-- {0} {1}(s)\r\n", Operation, ObjectType);
                    sb.AppendLine("--");
                    sb.AppendLine("-- " + new string('=', 80));
                    sb.AppendLine();

                    return sb.ToString();
                }

            }

            public StatementBlock(DbOperation operation, DbSchemaObjectType objectType, IEnumerable<StatementSet> statementSets)
            {
                ObjectType = objectType;
                Operation = operation;
                StatementSets = statementSets;
            }
        }

        public class StatementSet
        {
            public string ObjectName;
            public IEnumerable<string> Statements;

            public bool NeedsRevision
            {
                // The revision marker is plain text inside a generated statement, so any statement
                // containing it flags the set.
                get { return Statements.Where(s => s.Contains("-- !!! REVISION NECESSARY: ")).Count() > 0; }
            }

            public StatementSet(string objectName, IEnumerable<string> statements)
            {
                ObjectName = objectName;
                Statements = statements;
            }
        }


        public IEnumerable<StatementBlock> GetCreateStatementBlocks(DbSchemaObjectType filter)
        {
            // Same bitmask rule as GetCreateScript: a block passes when its ObjectType shares any
            // bit with the filter.
            return GetCreateStatementBlocks().Where(b => (b.ObjectType & filter) > 0);
        }


        /// <summary>
        /// Creation order: pre-creation statements, tables, primary keys, indexes, then foreign
        /// keys once every table and key exists. Functions, views, procedures, triggers, default
        /// records and post-creation statements follow. Blocks are yielded even when empty, and
        /// callers drop them. The specifics statements are requested twice, once to test and once
        /// to build.
        /// </summary>
        public virtual IEnumerable<StatementBlock> GetCreateStatementBlocks()
        {
            if (SchemaSpecifics != null && SchemaSpecifics.PreCreationStatements(Provider, Name).Any())
                yield return new StatementBlock(DbOperation.Create, DbSchemaObjectType.PreCreationStatements,
                    new[]
                    {
                        new StatementSet(Name, SchemaSpecifics.PreCreationStatements(Provider, Name))
                    });

            yield return new StatementBlock(DbOperation.Create, DbSchemaObjectType.Table,
                Tables.Values.Select(n => new StatementSet(n.Name, n.GetDdlCreate())));

            // Primary key sets are named "Table.Key", which shapes the snippet tag for them.
            yield return new StatementBlock(DbOperation.Create, DbSchemaObjectType.PrimaryKey,
                Tables.Values.Where(t => t.PrimaryKey != null).Select(t => new StatementSet(t.Name + "." + t.PrimaryKey.Name, t.PrimaryKey.GetDdlCreate())));

            yield return new StatementBlock(DbOperation.Create, DbSchemaObjectType.Index,
                Tables.Values.SelectMany(t => t.Indexes.Values).Select(n => new StatementSet(n.Parent.Name + "." + n.Name, n.GetDdlCreate())));

            yield return new StatementBlock(DbOperation.Create, DbSchemaObjectType.ForeignKey,
                Tables.Values.SelectMany(t => t.ForeignKeys.Values).Select(n => new StatementSet(n.Name, n.GetDdlCreate())));

            yield return new StatementBlock(DbOperation.Create, DbSchemaObjectType.Function,
                Functions.Values.Select(n => new StatementSet(n.Name, n.GetDdlCreate())));

            yield return new StatementBlock(DbOperation.Create, DbSchemaObjectType.View,
                Views.Values.Select(n => new StatementSet(n.Name, n.GetDdlCreate())));

            yield return new StatementBlock(DbOperation.Create, DbSchemaObjectType.Procedure,
                Procedures.Values.Select(n => new StatementSet(n.Name, n.GetDdlCreate())));

            yield return new StatementBlock(DbOperation.Create, DbSchemaObjectType.Trigger,
                Triggers.Values.Select(n => new StatementSet(n.Name, n.GetDdlCreate())));

            // DefaultRecords[0] holds the column names, so only tables with at least one value
            // row after it get a default-record block.
            yield return new StatementBlock(DbOperation.Create, DbSchemaObjectType.DefaultRecord,
                Tables.Values.Where(n => n.DefaultRecords.Count > 1).Select(n => new StatementSet(n.Name, n.GetDmlDefaultRecords())));

            if (SchemaSpecifics != null && SchemaSpecifics.PostCreationStatements(Provider, Name).Any())
                yield return new StatementBlock(DbOperation.Create, DbSchemaObjectType.PostCreationStatements,
                    new[]
                    {
                        new StatementSet(Name, SchemaSpecifics.PostCreationStatements(Provider, Name))
                    });
        }


        /// <summary>
        /// Migration first drops what depends on changed or removed objects, then creates, alters
        /// and drops tables, then recreates dependents. Drops pass the old collections first,
        /// creates the new ones first. Views are dropped only when removed; changed views get an
        /// Alter block later. Removed tables have their foreign keys, indexes and primary key
        /// dropped explicitly beforehand.
        /// </summary>
        public virtual IEnumerable<StatementBlock> GetMigrationStatementBlocks(DbSchema oldSchema)
        {
            if (SchemaSpecifics != null && SchemaSpecifics.PreCreationStatements(Provider, Name).Any())
                yield return new StatementBlock(DbOperation.Create, DbSchemaObjectType.PreCreationStatements,
                    new[]
                    {
                        new StatementSet(Name, SchemaSpecifics.PreCreationStatements(Provider, Name))
                    });

            /*
             * Drop operations
             * - Removal objects which are present in the source, but not in the target schema
             * - Alteration objects which are present in both schemas, but with a different definition
             */
            yield return new StatementBlock(DbOperation.Drop, DbSchemaObjectType.Trigger,
                GetOrphanOrAlteredObjects(oldSchema.Triggers, Triggers).Select(o => new StatementSet(o.Name, o.GetDdlDrop())));

            yield return new StatementBlock(DbOperation.Drop, DbSchemaObjectType.Procedure,
                GetOrphanOrAlteredObjects(oldSchema.Procedures, Procedures).Select(o => new StatementSet(o.Name, o.GetDdlDrop())));

            yield return new StatementBlock(DbOperation.Drop, DbSchemaObjectType.View,
                GetOrphanObjects(oldSchema.Views, Views).Select(o => new StatementSet(o.Name, o.GetDdlDrop())));

            yield return new StatementBlock(DbOperation.Drop, DbSchemaObjectType.Function,
                GetOrphanOrAlteredObjects(oldSchema.Functions, Functions).Select(o => new StatementSet(o.Name, o.GetDdlDrop())));

            yield return new StatementBlock(DbOperation.Drop, DbSchemaObjectType.ForeignKey,
                GetObjectPairs(oldSchema.Tables, Tables).SelectMany(t => GetOrphanOrAlteredObjects(t.Item1.ForeignKeys, t.Item2.ForeignKeys))
                .Concat(GetOrphanObjects(oldSchema.Tables, Tables).SelectMany(t => t.ForeignKeys.Values))
                .Select(o => new StatementSet(o.Name, o.GetDdlDrop())));

            yield return new StatementBlock(DbOperation.Drop, DbSchemaObjectType.Index,
                GetObjectPairs(oldSchema.Tables, Tables).SelectMany(t => GetOrphanOrAlteredObjects(t.Item1.Indexes, t.Item2.Indexes))
                .Concat(GetOrphanObjects(oldSchema.Tables, Tables).SelectMany(t => t.Indexes.Values))
                .Select(o => new StatementSet(o.Name, o.GetDdlDrop())));

            // An old primary key is dropped when the table is removed or when it does not equal
            // the new table's key. That includes the case where the new table has no primary key.
            yield return new StatementBlock(DbOperation.Drop, DbSchemaObjectType.PrimaryKey,
                GetObjectPairs(oldSchema.Tables, Tables).Where(t => t.Item1.PrimaryKey != null && !t.Item1.PrimaryKey.Equals(t.Item2.PrimaryKey))
                .Select(t => t.Item1.PrimaryKey)
                .Concat(GetOrphanObjects(oldSchema.Tables, Tables).Where(t => t.PrimaryKey != null).Select(t => t.PrimaryKey))
                .Select(o => new StatementSet(o.Name, o.GetDdlDrop())));

            /*
             * Create operations
             * - Creating everything those are present in target schema, absent in source schema
             * - Creating objects those are preset in both, but with altered definition
             *     (except tables, those cannot be altered/recreated, but only with complex operation mix)
             */
            yield return new StatementBlock(DbOperation.Create, DbSchemaObjectType.Table,
                GetOrphanObjects(Tables, oldSchema.Tables).Select(o => new StatementSet(o.Name, o.GetDdlCreate())));

            // Existing tables are changed in place through GetDdlAlter, with the old table as
            // argument, rather than dropped and recreated.
            yield return new StatementBlock(DbOperation.Alter, DbSchemaObjectType.Table,
                GetAlteredObjectPairs(Tables, oldSchema.Tables).Select(o => new StatementSet(o.Item1.Name, o.Item1.GetDdlAlter(o.Item2))));

            // Removed tables are dropped only after new tables were created and existing ones
            // altered.
            yield return new StatementBlock(DbOperation.Drop, DbSchemaObjectType.Table,
                GetOrphanObjects(oldSchema.Tables, Tables).Select(o => new StatementSet(o.Name, o.GetDdlDrop())));

            // A new primary key is created for new tables, and for existing ones whose key differs
            // from the old one.
            yield return new StatementBlock(DbOperation.Create, DbSchemaObjectType.PrimaryKey,
                GetObjectPairs(Tables, oldSchema.Tables).Where(t => t.Item1.PrimaryKey != null && !t.Item1.PrimaryKey.Equals(t.Item2.PrimaryKey))
                .Select(t => t.Item1.PrimaryKey)
                .Concat(GetOrphanObjects(Tables, oldSchema.Tables).Where(t => t.PrimaryKey != null).Select(t => t.PrimaryKey))
                .Select(o => new StatementSet(o.Name, o.GetDdlCreate())));

            yield return new StatementBlock(DbOperation.Create, DbSchemaObjectType.Index,
                GetObjectPairs(Tables, oldSchema.Tables).SelectMany(t => GetOrphanOrAlteredObjects(t.Item1.Indexes, t.Item2.Indexes))
                .Concat(GetOrphanObjects(Tables, oldSchema.Tables).SelectMany(t => t.Indexes.Values))
                .Select(o => new StatementSet(o.Name, o.GetDdlCreate())));

            yield return new StatementBlock(DbOperation.Create, DbSchemaObjectType.ForeignKey,
                GetObjectPairs(Tables, oldSchema.Tables).SelectMany(t => GetOrphanOrAlteredObjects(t.Item1.ForeignKeys, t.Item2.ForeignKeys))
                .Concat(GetOrphanObjects(Tables, oldSchema.Tables).SelectMany(t => t.ForeignKeys.Values))
                .Select(o => new StatementSet(o.Name, o.GetDdlCreate())));

            yield return new StatementBlock(DbOperation.Create, DbSchemaObjectType.Function,
                GetOrphanOrAlteredObjects(Functions, oldSchema.Functions).Select(o => new StatementSet(o.Name, o.GetDdlCreate())));

            yield return new StatementBlock(DbOperation.Create, DbSchemaObjectType.View,
                GetOrphanObjects(Views, oldSchema.Views).Select(o => new StatementSet(o.Name, o.GetDdlCreate())));

            yield return new StatementBlock(DbOperation.Alter, DbSchemaObjectType.View,
                GetAlteredObjectPairs(Views, oldSchema.Views).Select(o => new StatementSet(o.Item1.Name, o.Item1.GetDdlAlter(o.Item2))));

            yield return new StatementBlock(DbOperation.Create, DbSchemaObjectType.Procedure,
                GetOrphanOrAlteredObjects(Procedures, oldSchema.Procedures).Select(o => new StatementSet(o.Name, o.GetDdlCreate())));

            yield return new StatementBlock(DbOperation.Create, DbSchemaObjectType.Trigger,
                GetOrphanOrAlteredObjects(Triggers, oldSchema.Triggers).Select(o => new StatementSet(o.Name, o.GetDdlCreate())));

            if (SchemaSpecifics != null && SchemaSpecifics.PostCreationStatements(Provider, Name).Any())
                yield return new StatementBlock(DbOperation.Create, DbSchemaObjectType.PostCreationStatements,
                    new[]
                    {
                        new StatementSet(Name, SchemaSpecifics.PostCreationStatements(Provider, Name))
                    });
        }


        public IEnumerable<StatementBlock> GetPurgeStatementBlocks(DbSchemaObjectType filter)
        {
            return GetPurgeStatementBlocks().Where(b => (b.ObjectType & filter) > 0);
        }


        /// <summary>
        /// Purge order: views, triggers and foreign keys go before the tables they reference or sit
        /// on, and procedures and functions come last. Default records and pre- or post-creation
        /// statements have no purge block.
        /// </summary>
        public virtual IEnumerable<StatementBlock> GetPurgeStatementBlocks()
        {
            yield return new StatementBlock(DbOperation.Drop, DbSchemaObjectType.View,
                Views.Values.Select(n => new StatementSet(n.Name, n.GetDdlDrop())));

            yield return new StatementBlock(DbOperation.Drop, DbSchemaObjectType.Trigger,
                Tables.Values.SelectMany(t => t.Triggers.Values).Select(t => new StatementSet(t.Name, t.GetDdlDrop())));

            yield return new StatementBlock(DbOperation.Drop, DbSchemaObjectType.ForeignKey,
                Tables.Values.SelectMany(t => t.ForeignKeys.Values).Select(fk => new StatementSet(fk.Name, fk.GetDdlDrop())));

            yield return new StatementBlock(DbOperation.Drop, DbSchemaObjectType.Table,
                Tables.Values.Select(n => new StatementSet(n.Name, n.GetDdlDrop())));

            yield return new StatementBlock(DbOperation.Drop, DbSchemaObjectType.Procedure,
                Procedures.Values.Select(n => new StatementSet(n.Name, n.GetDdlDrop())));

            yield return new StatementBlock(DbOperation.Drop, DbSchemaObjectType.Function,
                Functions.Values.Select(n => new StatementSet(n.Name, n.GetDdlDrop())));
        }


        protected enum SqlGenerationMode
        {
            Direct,
            Script
        }
    }
}
