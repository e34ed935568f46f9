/*
 * Describes a column of an Oracle table: it parses and renders the type declaration, maps it to a
 * CLR type, and emits the DDL to add, change or drop the column. The DataTypeDdl setter splits a
 * declaration such as "VARCHAR2(20 CHAR)" into DataType, Length, Precision, Scale and Semantics,
 * and the getter reassembles it. AfterInitialize recognises a matching sequence and insert trigger
 * as an identity and removes both from the schema; GetDdlCreate regenerates that pair for an
 * identity column.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zalvavia.Data.Schema;

namespace Zalvavia.Data.Providers.Oracle.Schema
{
	[ObjectType(DbSchemaObjectType.TableColumn)]
	public class OracleSchemaTableColumn : DbSchemaTableColumn
	{
		private DbCharacterSemantics _Semantics;

		[ObjectProperty()]
		public int? Precision { get; internal set; }

		[ObjectProperty()]
		public int? Scale { get; internal set; }

		[ObjectProperty()]
		public DbCharacterSemantics Semantics
		{
			get
			{
				// NVARCHAR2 and NCHAR always report Char semantics, whatever value was stored.
				if (DataType.ToUpper() == "NVARCHAR2" || DataType.ToUpper() == "NCHAR")
				{
					return DbCharacterSemantics.Char;
				}
				return _Semantics;
			}
			internal set { _Semantics = value; }
		}

		[ObjectProperty()]
		public override string DefaultValue
		{
			// The "{now}" placeholder is expanded on read, so GetDdlAlter compares and writes the
			// expanded text.
			get { return _DefaultValue == null ? null : _DefaultValue.Replace("{now}", Schema.IsUtcVersion ? "SYS_EXTRACT_UTC(SYSTIMESTAMP)" : "SYSDATE"); }
			internal set { _DefaultValue = value == null ? value : value.Trim(); }
		}

		[ObjectProperty(false)]
		public override string DataTypeDdl
		{
			get
			{
				switch (DataType.ToUpper())
				{
					case "CHAR":
					case "VARCHAR2":
						// For example, Length 20 with Char semantics renders "VARCHAR2(20 CHAR)".
						return string.Format("{0}({1} {2})", DataType.ToUpper(), Length, Semantics.ToString().ToUpper());
					case "NUMBER":
						// An unset precision is written as "*" and an unset scale as 0, e.g.
						// "NUMBER(*,0)"; the setter parses "*" back to null. With neither set,
						// the bare "NUMBER" is written.
						if (!Precision.HasValue && !Scale.HasValue)
							return DataType.ToUpper();
						return string.Format("{0}({1},{2})", DataType.ToUpper(), Precision.HasValue ? Precision.ToString() : "*", Scale.HasValue ? Scale.ToString() : "0");
					case "FLOAT":
						return string.Format("{0}({1})", DataType.ToUpper(), Precision);
					case "TIMESTAMP":
						return Scale.HasValue ? string.Format("{0}({1})", DataType.ToUpper(), Scale) : DataType.ToUpper();
					default:
						return Length > 0 ? string.Format("{0}({1})", DataType.ToUpper(), Length) : DataType.ToUpper();
				}
			}
			internal set
			{
				// Every part is reset first so values from a previous type do not carry over, and
				// Semantics falls back to Byte when no suffix is given.
				Length = 0;
				Precision = null;
				Scale = null;
				Semantics = DbCharacterSemantics.Byte;
				int start = value.IndexOf("(");
				if (start > -1)
				{
					DataType = value.Substring(0, start).Trim().ToUpper();
					int end = value.LastIndexOf(")");
					if (end < 0)
						throw new Exception("Invalid datatype specification: " + value);
					string spec = value.Substring(start + 1, end - start - 1).Trim().ToUpper();
					switch (DataType)
					{
						case "CHAR":
						case "VARCHAR2":
							// The suffix is removed before the length is parsed: "20 CHAR" gives
							// Char and 20, while a bare "20" keeps Byte.
							if (spec.EndsWith("BYTE"))
							{
								Semantics = DbCharacterSemantics.Byte;
								spec = spec.Substring(0, spec.Length - 4).Trim();
							}
							else if (spec.EndsWith("CHAR"))
							{
								Semantics = DbCharacterSemantics.Char;
								spec = spec.Substring(0, spec.Length - 4).Trim();
							}
							Length = int.Parse(spec);
							break;
						case "NUMBER":
							// For example, "*,2" yields a null Precision and Scale 2, and "10"
							// yields Precision 10 with a null Scale.
							string[] specs = spec.Split(',').Select(s => s.Trim()).ToArray();
							if (specs[0] != "*")
								Precision = int.Parse(specs[0]);
							if (specs.Length > 1)
								Scale = int.Parse(specs[1]);
							break;
						case "FLOAT":
							Precision = int.Parse(spec);
							break;
						case "TIMESTAMP":
							Scale = int.Parse(spec);
							// The whole declaration becomes DataType, for example "TIMESTAMP(6)".
							// The getter therefore takes its default branch and, with Length 0,
							// writes it back unchanged, and CLRType matches it by its "TIMESTAMP("
							// prefix.
							DataType = value.Trim().ToUpper();
							break;
						default:
							Length = int.Parse(spec);
							break;
					}
				}
				else
				{
					// Without a parenthesis the whole text is the type, for example "DATE", and
					// the sizes keep their reset values.
					DataType = value.Trim().ToUpper();
				}
			}
		}

		public override Type CLRType
		{
			get
			{
				switch (DataType.ToUpper())
				{
					case "CHAR":
					case "VARCHAR2":
					case "CLOB":
					case "XMLTYPE":
					case "NCHAR":
					case "NVARCHAR2":
					case "NCLOB":
					case "LONG":
					case "ROWID":
					case "UROWID":
						return typeof(string);
					case "NUMBER":
						return typeof(decimal);
					case "FLOAT":
						return typeof(double);
					case "DATE":
					case "TIMESTAMP":
						return typeof(DateTime);
					case "RAW":
					case "BLOB":
					case "BFILE":
					case "LONG RAW":
						return typeof(byte[]);
					default:
						return DataType.StartsWith("TIMESTAMP(", StringComparison.OrdinalIgnoreCase) ? typeof(DateTime) : typeof(object);
				}
			}
		}

		protected OracleSchemaTableColumn()
			: base()
		{
		}

		protected override void AfterInitialize()
		{
			base.AfterInitialize();
			DbSchemaTable schemaTable = Parent as DbSchemaTable;
			OracleSchema schema = Schema as OracleSchema;
			// Detection applies only when the table's identity sequence and identity trigger both
			// exist under their expected names.
			if (schema.Sequences.ContainsKey(schemaTable.IdentitySequenceName) && schemaTable.Triggers.ContainsKey(schemaTable.IdentityTriggerName))
			{
				DbSchemaCodeObject trigger = schemaTable.Triggers[schemaTable.IdentityTriggerName];
				OracleSchemaSequence sequence = schema.Sequences[schemaTable.IdentitySequenceName];
				// This is a case-insensitive text search for the exact nextval assignment into
				// this column. On a match, the sequence and trigger are removed from the schema's
				// collections so that they are not handled as separate objects.
				if (trigger.CodeBody.ToUpper().Contains(string.Format("SELECT {0}.{1}.nextval INTO :new.{2} FROM DUAL", schema.QuotedName, sequence.QuotedName, QuotedName).ToUpper()))
				{
					schema.Sequences.Remove(sequence.Name);
					schemaTable.Triggers.Remove(trigger.Name);
					IsIdentity = true;
				}
			}
		}

		public override IEnumerable<string> GetDdlCreate()
		{
			// Mandatory columns without a default, and identity columns, are added nullable first,
			// then filled, and made NOT NULL only in the last statement, because Oracle rejects
			// adding a NOT NULL column without a default to a table that has rows.
			if ((!IsNullable && DefaultValue == null) || IsIdentity)
			{
				yield return string.Format("ALTER TABLE {0}.{1} ADD ({2} {3})", Schema.QuotedName, Parent.QuotedName, QuotedName, DataTypeDdl);
				if (IsIdentity)
				{
					// Existing rows are numbered 1 to n, and the sequence then starts at the row
					// count plus one; for example, 5 rows give START WITH 6, so new values follow
					// on.
					yield return string.Format("UPDATE {0}.{1} SET {2} = ROWNUM", Schema.QuotedName, Parent.QuotedName, QuotedName);
					yield return "COMMIT";

					OracleSchemaTable schemaTable = Parent as OracleSchemaTable;

					StringBuilder sb = new StringBuilder();
					sb.AppendLine("DECLARE M NUMBER;");
					sb.AppendLine("BEGIN");
					// The count is only known at run time, so the sequence is created through
					// EXECUTE IMMEDIATE with the start value concatenated in.
					sb.AppendFormat("\tSELECT (COUNT(0)+1) INTO M FROM {0}.{1};", Schema.QuotedName, Parent.QuotedName);
					sb.AppendLine();
					sb.AppendFormat("\tEXECUTE IMMEDIATE 'CREATE SEQUENCE {0}.{1} INCREMENT BY 1 START WITH ' || TO_CHAR(M);", Schema.QuotedName, ToQE(schemaTable.IdentitySequenceName));
					sb.AppendLine();
					sb.AppendLine("END;");
					yield return sb.ToString();

					sb = new StringBuilder();
					sb.AppendFormat("CREATE TRIGGER {0}.{1}", Schema.QuotedName, ToQE(schemaTable.IdentityTriggerName));
					sb.AppendLine();
					sb.AppendFormat("BEFORE INSERT ON {0}.{1}", Schema.QuotedName, schemaTable.QuotedName);
					sb.AppendLine();
					sb.AppendLine("FOR EACH ROW");
					sb.AppendLine("BEGIN");
					sb.AppendFormat("\tSELECT {0}.{1}.nextval INTO :new.{2} FROM DUAL;", Schema.QuotedName, ToQE(schemaTable.IdentitySequenceName), QuotedName);
					sb.AppendLine();
					sb.Append("END;");
					yield return sb.ToString();
				}
				else
				{
					StringBuilder sb = new StringBuilder();
					// This statement contains a placeholder that must be replaced by hand before
					// it is run.
					sb.AppendLine("-- !!! REVISION NECESSARY: Assign value for mandatory column by editing the following statement!");
					sb.AppendFormat("UPDATE {0}.{1}", Schema.QuotedName, Parent.QuotedName);
					sb.AppendLine();
					sb.AppendFormat("SET {0} = <value for new column>", QuotedName);
					sb.AppendLine();
					yield return sb.ToString();
					yield return "COMMIT";
				}
				yield return string.Format("ALTER TABLE {0}.{1} MODIFY {2} NOT NULL", Schema.QuotedName, Parent.QuotedName, QuotedName);
			}
			else
			{
				yield return string.Format("ALTER TABLE {0}.{1} ADD ({2})", Schema.QuotedName, Parent.QuotedName, GetDefinitionDdl());
			}
		}

		public override IEnumerable<string> GetDdlAlter(DbSchemaBase oldObject)
		{
			OracleSchemaTableColumn oldColumn = oldObject as OracleSchemaTableColumn;
			// A change of identity is only flagged with a comment, and no statement is generated
			// for it.
			if (IsIdentity != oldColumn.IsIdentity)
			{
				yield return "-- !!! REVISION NECESSARY: Identity change may force table recreation!";
			}
			StringBuilder sb = new StringBuilder();
			// Only changed attributes are appended. For example, a change from nullable to
			// mandatory alone gives "MODIFY col NOT NULL", and a removed default is written as
			// DEFAULT (NULL).
			if (DataTypeDdl != oldColumn.DataTypeDdl)
				sb.Append(" " + DataTypeDdl);
			if (DefaultValue != oldColumn.DefaultValue)
				sb.Append(" DEFAULT " + (DefaultValue ?? "(NULL)"));
			if (IsNullable != oldColumn.IsNullable)
				sb.Append((IsNullable ? string.Empty : " NOT") + " NULL");
			// When nothing differs, no statement is yielded.
			if (sb.Length > 0)
			{
				StringBuilder alterStatement = new StringBuilder();
				if (!IsNullable && oldColumn.IsNullable)
				{
					alterStatement.AppendLine("-- !!! REVISION NECESSARY: Column becomes mandatory; additional update operation may be necessary!");
				}
				alterStatement.AppendFormat("ALTER TABLE {0}.{1} MODIFY {2}{3}", Schema.QuotedName, Parent.QuotedName, QuotedName, sb);
				yield return alterStatement.ToString();
			}
		}

		public override IEnumerable<string> GetDdlDrop()
		{
			yield return string.Format("ALTER TABLE {0}.{1} DROP ({2})", Schema.QuotedName, Parent.QuotedName, QuotedName);
		}

		internal override string GetDefinitionDdl()
		{
			StringBuilder sb = new StringBuilder();
			// The fragment runs in the order name, type, optional default, then NOT NULL, as used
			// in the plain ADD of GetDdlCreate.
			sb.AppendFormat("{0} {1}", QuotedName, DataTypeDdl);
			if (DefaultValue != null)
			{
				sb.AppendFormat(" DEFAULT {0}", DefaultValue);
			}
			if (!IsNullable)
				sb.Append(" NOT NULL");
			return sb.ToString();
		}
	}
}
