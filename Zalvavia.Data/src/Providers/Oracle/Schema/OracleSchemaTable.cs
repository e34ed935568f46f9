/*
 * Generates Oracle DDL for tables. A table may be permanent or a global temporary table, whose
 * rows last for the session or the transaction. Creation returns the CREATE TABLE statement and,
 * when an identity column exists, a sequence plus a BEFORE INSERT trigger. That trigger fills the
 * column from the sequence. Dropping removes the trigger and sequence before the table. Default
 * records are followed by a COMMIT.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zalvavia.Data.Schema;

namespace Zalvavia.Data.Providers.Oracle.Schema
{
	/// <summary>
	/// Models an Oracle table.
	/// </summary>
	[ObjectType(DbSchemaObjectType.Table)]
	public class OracleSchemaTable : DbSchemaTable
	{
		#region Schema related properties

		[ObjectProperty]
		public DbTemporaryTableType Temporary { get; protected set; }
		/// <summary>
		/// Every temporary mode other than No makes a global temporary table.
		/// </summary>
		public override bool IsTemporary { get { return (Temporary != DbTemporaryTableType.No); } }

		#endregion

		protected OracleSchemaTable() : base() { ; }

		public override IEnumerable<string> GetDdlCreate()
		{
			List<string> ddl = new List<string>();
			StringBuilder sb = new StringBuilder();
			if (this.Temporary == DbTemporaryTableType.No)
			{
				sb.Append("CREATE TABLE");
			}
			else
			{
				sb.Append("CREATE GLOBAL TEMPORARY TABLE");
			}
			sb.AppendFormat(" {0}.{1} (", this.Schema.QuotedName, this.QuotedName);
			sb.AppendLine();
			// Columns are written in Ordinal order, each indented by a tab and separated by a
			// comma and a line break.
			sb.AppendLine(String.Join(",\r\n", this.Columns.Values.OrderBy(col => col.Ordinal).Select(col => "\t" + col.GetDefinitionDdl()).ToArray()));
			// Session maps to ON COMMIT PRESERVE ROWS and Transaction to ON COMMIT DELETE ROWS. A
			// tablespace is added only in the default branch, which covers permanent tables.
			switch (this.Temporary)
			{
				case DbTemporaryTableType.Session:
					sb.Append(") ON COMMIT PRESERVE ROWS");
					break;
				case DbTemporaryTableType.Transaction:
					sb.Append(") ON COMMIT DELETE ROWS");
					break;
				default:
					sb.Append(")");
					if (this.Storage != null)
						sb.Append(" TABLESPACE " + this.ToQE(this.Storage));
					break;
			}
			ddl.Add(sb.ToString());

			// Only the first column marked as identity is filled by the trigger.
			DbSchemaTableColumn identityColumn = this.Columns.Values.Where(c => c.IsIdentity).FirstOrDefault();
			if (identityColumn != null)
			{
				// The identity sequence always starts at 1 and increments by 1, whatever the table
				// holds.
				ddl.Add(String.Format("CREATE SEQUENCE {0}.{1} INCREMENT BY {2} START WITH {3}",
					this.Schema.QuotedName,
					this.ToQE(this.IdentitySequenceName),
					1,
					1
					));

				sb = new StringBuilder();
				sb.AppendFormat("CREATE OR REPLACE TRIGGER {0}.{1}", this.Schema.QuotedName, this.ToQE(this.IdentityTriggerName));
				sb.AppendLine();
				sb.AppendFormat("BEFORE INSERT ON {0}.{1}", this.Schema.QuotedName, this.QuotedName);
				sb.AppendLine();
				sb.AppendLine("FOR EACH ROW");
				sb.AppendLine("BEGIN");
				sb.AppendFormat("\tSELECT {0}.{1}.nextval INTO :new.{2} FROM DUAL;",
					this.Schema.QuotedName,
					this.ToQE(this.IdentitySequenceName),
					identityColumn.QuotedName);
				sb.AppendLine();
				sb.Append("END;");
				// Carriage returns are removed so the trigger text uses LF only.
				ddl.Add(sb.ToString().Replace("\r",""));
			}

			return ddl;
		}

		public override IEnumerable<string> GetDdlDrop()
		{
			// The trigger and sequence are dropped before the table when an identity column
			// exists.
			if (this.HasIdentityColumn)
			{
				yield return String.Format("DROP TRIGGER {0}.{1}", this.Schema.QuotedName, this.ToQE(this.IdentityTriggerName));
				yield return String.Format("DROP SEQUENCE {0}.{1}", this.Schema.QuotedName, this.ToQE(this.IdentitySequenceName));
			}
			// CASCADE CONSTRAINTS also removes foreign keys in other tables that refer to this
			// one, and PURGE skips the recycle bin.
			yield return String.Format("DROP TABLE {0}.{1} CASCADE CONSTRAINTS PURGE", this.Schema.QuotedName, this.QuotedName);
		}

		public override IEnumerable<string> GetDmlDefaultRecords()
		{
			// A COMMIT follows the default-record statements so the inserted rows are committed.
			return base.GetDmlDefaultRecords().Concat(new string[] { "COMMIT" });
		}
	}
}
