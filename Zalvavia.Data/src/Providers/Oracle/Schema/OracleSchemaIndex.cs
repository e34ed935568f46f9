/*
 * Emits Oracle DDL for a table index. A primary key becomes an ALTER TABLE ... ADD CONSTRAINT and
 * is dropped with CASCADE; any other index becomes CREATE [UNIQUE] INDEX in the table's schema,
 * with an optional tablespace. In both cases, columns are listed in Ordinal order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

using Zalvavia.Data.Schema;

namespace Zalvavia.Data.Providers.Oracle.Schema
{
	/// <summary>
	/// Models an Oracle index.
	/// </summary>
	[ObjectType(DbSchemaObjectType.Index)]
	public class OracleSchemaIndex : DbSchemaIndex
	{
		protected OracleSchemaIndex() : base() { ; }

		public override IEnumerable<string> GetDdlCreate()
		{
			StringBuilder sb = new StringBuilder();
			if (this.IsPrimaryKey == true)
			{
				sb.AppendFormat("ALTER TABLE {0}.{1}", this.Schema.QuotedName, this.Parent.QuotedName);
				sb.AppendLine();
				sb.AppendFormat("ADD CONSTRAINT {0} PRIMARY KEY (", this.QuotedName);
				// Key columns are always quoted; no storage clause is added on this path.
				sb.Append(String.Join(", ", this.Columns.Values.OrderBy(col => col.Ordinal).Select(col => col.QuotedName).ToArray()));
				sb.Append(")");
			}
			else
			{
				sb.Append("CREATE ");
				if (this.IsUnique == true)
					sb.Append("UNIQUE ");

				sb.AppendFormat("INDEX {0}.{1} ON {0}.{2} (", this.Schema.QuotedName, this.QuotedName, this.Parent.QuotedName);
				// A column name containing "(" is treated as an expression and written unquoted,
				// so a name such as UPPER(NAME) is not wrapped in delimiters.
				sb.Append(String.Join(", ", this.Columns.Values.OrderBy(col => col.Ordinal).Select(col => col.Name.IndexOf('(') >= 0 ? col.Name : col.QuotedName).ToArray()));
				sb.Append(")");
				if (this.Storage != null)
					sb.Append(" TABLESPACE " + ToQE(this.Storage));
			}
			return new string[] { sb.ToString() };
		}

		public override IEnumerable<string> GetDdlDrop()
		{
			if (this.IsPrimaryKey == true)
			{
				// CASCADE drops the constraint even when foreign keys refer to it.
				return new string[] { String.Format("ALTER TABLE {0}.{1} DROP CONSTRAINT {2} CASCADE", this.Schema.QuotedName, this.Parent.QuotedName, this.QuotedName) };
			}
			else
			{
				return new string[] { String.Format("DROP INDEX {0}.{1}", this.Schema.QuotedName, this.QuotedName) };
			}
		}
	}
}
