/*
 * Builds PostgreSQL DDL for an index. A primary key becomes an ALTER TABLE ... ADD CONSTRAINT on
 * the parent table, and any other index becomes a CREATE [UNIQUE] INDEX with an optional
 * tablespace and a partial-index WHERE clause taken from Predicate. Drop DDL follows the same
 * split between constraint and index.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zalvavia.Data.Schema;

namespace Zalvavia.Data.Providers.Postgres.Schema
{
    [ObjectType(DbSchemaObjectType.Index)]
    public class PostgresSchemaIndex : DbSchemaIndex
    {
        /// <summary>
        /// Returns the WHERE condition of a <see cref="DbSchemaObjectType.Index"/> object.
        /// </summary>
        [ObjectProperty(CustomComparerType = typeof(PredicateComparer))]
        public string Predicate
        {
            get;
            internal set;
        }

        public override IEnumerable<string> GetDdlCreate()
        {
            StringBuilder sb = new StringBuilder();

            if (IsPrimaryKey)
            {
                sb.AppendFormat("ALTER TABLE {0}.{1}", Schema.QuotedName, Parent.QuotedName);
                sb.AppendLine();
                sb.AppendFormat("ADD CONSTRAINT {0} PRIMARY KEY (", QuotedName);
                // Key columns are listed in Ordinal order, not in dictionary order.
                sb.Append(String.Join(", ", (from col in Columns.Values
                                             orderby col.Ordinal
                                             select col.QuotedName).ToArray()));
                sb.Append(")");
            }
            else
            {
                sb.Append("CREATE ");

                if (IsUnique)
                {
                    sb.Append("UNIQUE ");
                }

                sb.AppendFormat("INDEX {0} ON {1}.{2} (", QuotedName, Schema.QuotedName, Parent.QuotedName);
                // A column name containing '(' is an expression and is emitted as written, because
                // quoting it would make PostgreSQL read the whole expression as one column name.
                sb.Append(String.Join(", ", (from col in Columns.Values
                                             orderby col.Ordinal
                                             select col.Name.IndexOf('(') >= 0 ? col.Name : col.QuotedName).ToArray()));
                sb.Append(")");

                // Storage is emitted as " TABLESPACE <name>" after the column list, before the predicate.
                if (!String.IsNullOrEmpty(Storage))
                {
                    sb.AppendFormat(" TABLESPACE {0}", ToQE(Storage));
                }

                if (!String.IsNullOrEmpty(Predicate))
                {
                    sb.AppendFormat(" WHERE {0}", Predicate);
                }
            }

            return new[] { sb.ToString() };
        }

        public override IEnumerable<string> GetDdlDrop()
        {
            if (IsPrimaryKey)
            {
                yield return $"ALTER TABLE {Schema.QuotedName}.{Parent.QuotedName} DROP CONSTRAINT {QuotedName}";
            }
            else
            {
                // The index name is qualified by schema only, not by table, because PostgreSQL
                // indexes share the schema's namespace.
                yield return $"DROP INDEX IF EXISTS {Schema.QuotedName}.{QuotedName} CASCADE";
            }
        }
    }
}
