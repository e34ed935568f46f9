/*
 * Describes a table's foreign key constraint: the referenced table, plus a map of its columns
 * keyed by name and ignoring case. It produces DDL of three kinds. Create is an ALTER TABLE with
 * ADD CONSTRAINT. Drop is a DROP CONSTRAINT. Alter is a drop followed by a create, used whenever
 * the two keys differ.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Zalvavia.Data.Schema
{
    [ObjectType(DbSchemaObjectType.ForeignKey)]
    public class DbSchemaForeignKey : DbSchemaBase
    {
        [ObjectProperty]
        public string RefTable { get; internal set; }

        #region Related Objects

        [ObjectType(DbSchemaObjectType.ForeignKeyColumn)]
        public Dictionary<string, DbSchemaForeignKeyColumn> Columns { get; internal set; }

        #endregion


        public DbSchemaForeignKey()
        {
            Columns = new Dictionary<string, DbSchemaForeignKeyColumn>(StringComparer.OrdinalIgnoreCase);
        }


        #region DDL

        public virtual IEnumerable<string> GetDdlCreate()
        {
            var sb = new StringBuilder();
            sb.AppendLine($"ALTER TABLE {Schema.QuotedName}.{Parent.QuotedName}");
            // Both column lists walk Columns.Values in the same sequence, so the nth local column
            // pairs with the nth referenced column.
            sb.AppendLine($"ADD CONSTRAINT {QuotedName} FOREIGN KEY ({String.Join(",", from c in Columns.Values select c.QuotedName)})");
            // The referenced table is written under this key's own schema.
            sb.AppendLine($"REFERENCES {Schema.QuotedName}.{ToQE(RefTable)} ({String.Join(",", from c in Columns.Values select ToQE(c.RefColumn))})");

            yield return sb.ToString();
        }

        public virtual IEnumerable<string> GetDdlDrop()
        {
            yield return $"ALTER TABLE {Schema.QuotedName}.{Parent.QuotedName} DROP CONSTRAINT {QuotedName}";
        }
        
        public virtual IEnumerable<string> GetDdlAlter(DbSchemaBase oldObject)
        {
            // Any difference leads to two statements, dropping the constraint and then recreating
            // it. Dropping first frees the constraint name before it is reused.
            if (!Equals(oldObject))
                return GetDdlDrop().Concat(GetDdlCreate());

            return Enumerable.Empty<string>();
        }

        #endregion
    }
}
