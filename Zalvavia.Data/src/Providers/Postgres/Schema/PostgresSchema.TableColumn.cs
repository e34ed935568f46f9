/*
 * Represents a PostgreSQL table column. It maps the type name to a CLR type, converts between a
 * 'type(length)' string and separate DataType and Length values, expands a {now} placeholder in
 * defaults, and produces ADD, DROP and ALTER COLUMN statements. GetDefinitionDdl is the column
 * clause shared by CREATE TABLE and ADD, while GetDdlAlter emits only what changed between two
 * columns.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Zalvavia.Data.Schema;

namespace Zalvavia.Data.Providers.Postgres.Schema
{
    [ObjectType(DbSchemaObjectType.TableColumn)]
    public class PostgresSchemaTableColumn : DbSchemaTableColumn
    {
        public override Type CLRType
        {
            get
            {
                // Only these internal type names are mapped; anything else, such as numeric or
                // float8, yields Object.
                switch (DataType.ToLowerInvariant())
                {
                    case "bool":
                        return typeof(Boolean);
                    case "text":
                    case "bpchar":
                    case "varchar":
                    case "xml":
                        return typeof(String);
                    case "date":
                    case "timestamp":
                        return typeof(DateTime);
                    case "int2":
                        return typeof(Int16);
                    case "int4":
                        return typeof(Int32);
                    case "int8":
                        return typeof(Int64);
                    case "float4":
                        return typeof(Single);
                    case "bytea":
                        return typeof(Byte[]);
                }

                return typeof(Object);
            }
        }

        [ObjectProperty(false)]
        public override string DataTypeDdl
        {
            get
            {
                // Length -1 is written as (max), and 0 means no length suffix.
                switch (Length)
                {
                    case -1:
                        return String.Format("{0}(max)", DataType);
                    case 0:
                        return DataType;
                    default:
                        return String.Format("{0}({1})", DataType, Length);
                }
            }
            internal set
            {
                // Parses 'varchar(50)' into DataType varchar and Length 50, 'text' into Length 0,
                // and a '(max)' suffix into -1. A missing ')' throws, and a spec that is not a
                // single integer, such as '10,2', makes Int32.Parse throw.
                int index = value.IndexOf("(");
                if (index > -1)
                {
                    DataType = value.Substring(0, index).Trim();

                    int endIndex = value.LastIndexOf(")");
                    if (endIndex < 0)
                    {
                        throw new System.Exception("Invalid datatype specification: " + value);
                    }

                    string lengthSpec = value.Substring(index + 1, endIndex - index - 1).Trim();
                    if (String.Equals(lengthSpec, "max", StringComparison.OrdinalIgnoreCase))
                    {
                        Length = -1;
                    }
                    else
                    {
                        Length = Int32.Parse(lengthSpec);
                    }
                }
                else
                {
                    DataType = value.Trim();
                    Length = 0;
                }
            }
        }

        [ObjectProperty(CustomComparerType = typeof(TableColumnDefaultValueComparer))]
        public override string DefaultValue
        {
            get
            {
                if (_DefaultValue == null)
                {
                    return null;
                }
                else
                {
                    // {now} is replaced on every read: by the UTC timestamp expression when
                    // Schema.IsUtcVersion is set, and by NOW() otherwise. Comparisons and DDL
                    // therefore see the expanded form.
                    return _DefaultValue.Replace("{now}", Schema.IsUtcVersion ? "timezone('UTC'::text, CURRENT_TIMESTAMP)" : "NOW()");
                }
            }
            internal set
            {
                // Trimming on write keeps surrounding whitespace from making two defaults unequal.
                _DefaultValue = value == null ? value : value.Trim();
            }
        }

        public override IEnumerable<string> GetDdlCreate()
        {
            // PostgreSQL cannot add a NOT NULL column without a default to a table that already
            // has rows. The column is therefore added as nullable, filled by an UPDATE whose
            // '<value for new column>' placeholder has to be replaced by hand, and then set to NOT
            // NULL. Each of the three statements is yielded separately.
            if (!IsNullable && DefaultValue == null && !IsIdentity)
            {
                yield return String.Format("ALTER TABLE {0}.{1} ADD {2} {3} NULL", Schema.QuotedName, Parent.QuotedName, QuotedName, DataTypeDdl);

                StringBuilder sb = new StringBuilder();
                sb.AppendLine("-- !!! REVISION NECESSARY: Assign value for mandatory column by editing the following statement!");
                sb.AppendFormat("UPDATE {0}.{1}", Schema.QuotedName, Parent.QuotedName);
                sb.AppendLine();
                sb.AppendFormat("SET {0} = <value for new column>", QuotedName);
                sb.AppendLine();
                yield return sb.ToString();

                yield return String.Format("ALTER TABLE {0}.{1} ALTER COLUMN {2} SET NOT NULL", Schema.QuotedName, Parent.QuotedName, QuotedName);
            }
            else
            {
                yield return String.Format("ALTER TABLE {0}.{1} ADD {2}", Schema.QuotedName, Parent.QuotedName, GetDefinitionDdl());
            }
        }

        public override IEnumerable<string> GetDdlDrop()
        {
            yield return String.Format("ALTER TABLE {0}.{1} DROP COLUMN {2}", Schema.QuotedName, Parent.QuotedName, QuotedName);
        }

        public override IEnumerable<string> GetDdlAlter(DbSchemaBase oldObject)
        {
            // The cast throws InvalidCastException if the old object is not a PostgreSQL column.
            // Changes are emitted in the order type, nullability, default, each as its own
            // statement.
            PostgresSchemaTableColumn oldColumn = (PostgresSchemaTableColumn)oldObject;

            if (DataTypeDdl != oldColumn.DataTypeDdl)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("ALTER TABLE {0}.{1} ALTER COLUMN {2} TYPE {3}", Schema.QuotedName, Parent.QuotedName, QuotedName, DataTypeDdl);
                yield return sb.ToString();
            }

            if (IsNullable != oldColumn.IsNullable)
            {
                StringBuilder sb = new StringBuilder();
                if (!IsNullable)
                {
                    sb.AppendLine("-- !!! REVISION NECESSARY: Column becomes mandatory; additional update operation may be necessary!");
                }
                sb.AppendFormat("ALTER TABLE {0}.{1} ALTER COLUMN {2} {3} NOT NULL", Schema.QuotedName, Parent.QuotedName, QuotedName, IsNullable ? "DROP" : "SET");
                yield return sb.ToString();
            }

            // Defaults are compared after {now} expansion. A new default that is null or empty
            // drops the old one.
            if (DefaultValue != oldColumn.DefaultValue)
            {
                StringBuilder sb = new StringBuilder();
                sb.AppendFormat("ALTER TABLE {0}.{1} ALTER COLUMN {2} {3}", Schema.QuotedName, Parent.QuotedName, QuotedName, String.IsNullOrEmpty(DefaultValue) ? "DROP DEFAULT" : "SET DEFAULT " + DefaultValue);
                yield return sb.ToString();
            }
        }

        internal override string GetDefinitionDdl()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("{0} {1}", QuotedName, DataTypeDdl);
            // An identity column gets only the identity clause, which includes NOT NULL;
            // IsNullable and DefaultValue are ignored for it. For example, varchar with Length 50,
            // not nullable, default 'x' gives '<name> varchar(50) NOT NULL DEFAULT ('x')'.
            if (IsIdentity)
            {
                sb.AppendFormat(" GENERATED BY DEFAULT AS IDENTITY NOT NULL");
            }
            else
            {
                sb.Append(IsNullable ? " NULL" : " NOT NULL");

                if (DefaultValue != null)
                {
                    sb.AppendFormat(" DEFAULT ({0})", DefaultValue);
                }
            }

            return sb.ToString();
        }
    }
}
