/*
 * Abstract base for table definitions. It keeps columns, all indexes including the primary key,
 * triggers and foreign keys, each in a map that ignores case, plus default rows to insert.
 * Subclasses supply create and drop DDL. GetDdlAlter compares the table with an older version but
 * only emits column changes. Default rows round-trip through XML via DefaultRecordXml, and
 * GetDmlDefaultRecords turns them into INSERT statements. The identity helpers build trigger and
 * sequence names from the table name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml.Linq;

namespace Zalvavia.Data.Schema
{
    [ObjectType(DbSchemaObjectType.Table)]
    public abstract class DbSchemaTable : DbSchemaBase
    {
        #region DDL

        public abstract IEnumerable<string> GetDdlCreate();
        public abstract IEnumerable<string> GetDdlDrop();

        /// <summary>
        /// Statements come out in a fixed order. First come creates for columns found only here.
        /// Next come alters for each pair that GetAlteredObjectPairs returns, called on this
        /// table's column with the old one as argument. Last come drops for columns found only in
        /// the old table. Indexes, triggers and foreign keys are not compared here.
        /// </summary>
        public virtual IEnumerable<string> GetDdlAlter(DbSchemaBase oldObject)
        {
            var list = new List<string>();

            var oldTable = oldObject as DbSchemaTable;
            if (!Equals(oldObject))
            {
                // add new columns
                list.AddRange(DbSchemaBase.GetOrphanObjects(this.Columns, oldTable.Columns).SelectMany(col => col.GetDdlCreate()));

                // alter existing columns
                list.AddRange(DbSchemaBase.GetAlteredObjectPairs(this.Columns, oldTable.Columns).SelectMany(p => p.Item1.GetDdlAlter(p.Item2)));

                // drop unneeded columns
                list.AddRange(DbSchemaBase.GetOrphanObjects(oldTable.Columns, this.Columns).SelectMany(col => col.GetDdlDrop()));
            }

            return list;
        }

        /// <summary>
        /// The first record is a header of column names, and each later record is one row of
        /// values. Example: records [[Id, Name], [1, 'x'], [2, 'y']] give two statements, INSERT
        /// INTO schema.table (Id, Name) VALUES (1, 'x') and then the same with (2, 'y'). Header
        /// names are quoted, but values are joined verbatim.
        /// </summary>
        public virtual IEnumerable<string> GetDmlDefaultRecords()
        {
            if (DefaultRecords.Count == 0)
                return Enumerable.Empty<string>();

            StringBuilder statement = new StringBuilder();

            statement = new StringBuilder();
                        statement.AppendFormat("INSERT INTO {0}.{1} ", this.Schema.QuotedName, QuotedName);
                        statement.AppendLine();
            statement.Append("(");                    statement.Append(String.Join(", ", (from col in DefaultRecords[0] select ToQE(col)).ToArray()));                                                statement.AppendLine(")");
            statement.Append("VALUES ");

            // Skip(1) drops the header, so a list holding only a header yields no statements. The
            // query is lazy and reads DefaultRecords each time it is enumerated.
            return 
                from rec in DefaultRecords.Skip(1)
                select String.Format("{0}({1})", statement, String.Join(", ", rec.ToArray()));
        }

        #endregion

        [ObjectProperty(false)]
        public string Storage { get; internal set; }
        /// <summary>
        /// The getter writes DefaultRecords as defaultrecords, record and column elements, with one
        /// column element per value, in order. The setter parses the same shape back and replaces
        /// the whole list. A null or malformed value makes XDocument.Parse throw.
        /// </summary>
        [ObjectProperty(false)]
        public string DefaultRecordXml
        {
            get
            {
                if (DefaultRecords != null)
                    return new XElement("defaultrecords",
                                from r in DefaultRecords
                                select new XElement("record",
                                            from c in r
                                            select new XElement("column", c)
                                        )
                            ).ToString();

                return null;
            }
            set
            {
                DefaultRecords = XDocument.Parse(value).Root.Elements("record")
                                    .Select(e => e.Elements("column").Select(v => v.Value).ToList())
                                    .ToList();
            }
        }


        #region Related Object

        [ObjectType(DbSchemaObjectType.TableColumn)]
        public Dictionary<string, DbSchemaTableColumn> Columns { get; internal set; }

        [ObjectType(DbSchemaObjectType.Index)]
        public Dictionary<string, DbSchemaIndex> AllIndexes { get; internal set; }

        [ObjectType(DbSchemaObjectType.Trigger)]
        public Dictionary<string, DbSchemaCodeObject> Triggers { get; internal set; }

        [ObjectType(DbSchemaObjectType.ForeignKey)]
        public Dictionary<string, DbSchemaForeignKey> ForeignKeys { get; internal set; }

        public List<List<string>> DefaultRecords { get; internal set; }

        #endregion

        
        /// <summary>
        /// Example: table 'orders' gives TRG_ORDERS_ID. ToUpper uses the current culture.
        /// </summary>
        public string IdentityTriggerName
        {
            get { return "TRG_" + Name.ToUpper() + "_ID"; }
        }


        /// <summary>
        /// Example: table 'orders' gives SEQ_ORDERS.
        /// </summary>
        public string IdentitySequenceName
        {
            get { return "SEQ_" + this.Name.ToUpper(); }
        }


        /// <summary>
        /// Returns the first column flagged IsIdentity, or null if there is none.
        /// </summary>
        public DbSchemaTableColumn IdentityColumn
        {
            get { return Columns.Values.FirstOrDefault(c => c.IsIdentity); }
        }


        public bool HasIdentityColumn
        {
            get { return (IdentityColumn != null); }
        }


        public DbSchemaIndex PrimaryKey
        {
            get { return AllIndexes.Values.FirstOrDefault(i => i.IsPrimaryKey); }
        }


        /// <summary>
        /// Builds a new dictionary on each access, leaving out the primary key, so changes made to
        /// the result do not reach AllIndexes.
        /// </summary>
        public Dictionary<string, DbSchemaIndex> Indexes
        {
            get { return AllIndexes.Values.Where(i => i.IsPrimaryKey == false).ToDictionary(i => i.Name, StringComparer.OrdinalIgnoreCase); }
        }


        public virtual bool IsTemporary
        {
            get { return false; }
        }


        protected DbSchemaTable()
        {
            Columns = new Dictionary<string, DbSchemaTableColumn>(StringComparer.OrdinalIgnoreCase);
            AllIndexes = new Dictionary<string, DbSchemaIndex>(StringComparer.OrdinalIgnoreCase);
            Triggers = new Dictionary<string, DbSchemaCodeObject>(StringComparer.OrdinalIgnoreCase);
            ForeignKeys = new Dictionary<string, DbSchemaForeignKey>(StringComparer.OrdinalIgnoreCase);

            // Starts empty rather than null, so GetDmlDefaultRecords can read Count without a
            // check.
            DefaultRecords = new List<List<string>>();
        }
    }
}
