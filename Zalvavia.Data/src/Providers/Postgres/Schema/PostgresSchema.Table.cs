/*
 * Emits a CREATE TABLE statement whose column lines come from each column's GetDefinitionDdl in
 * Ordinal order, tab-indented and separated by a comma and CRLF. Dropping uses DROP TABLE IF
 * EXISTS with CASCADE, which also removes objects depending on the table.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Zalvavia.Data.Schema;

namespace Zalvavia.Data.Providers.Postgres.Schema
{
    [ObjectType(DbSchemaObjectType.Table)]
    public class PostgresSchemaTable : DbSchemaTable
    {
        public override IEnumerable<string> GetDdlCreate()
        {
            StringBuilder sb = new StringBuilder();

            sb.AppendFormat("CREATE TABLE {0}.{1} (", Schema.QuotedName, QuotedName);
            sb.AppendLine();

            sb.AppendLine(String.Join(",\r\n", (from col in Columns.Values
                                                orderby col.Ordinal
                                                select "\t" + col.GetDefinitionDdl()).ToArray()));
            sb.Append(")");

            yield return sb.ToString();
        }

        public override IEnumerable<string> GetDdlDrop()
        {
            yield return $"DROP TABLE IF EXISTS {Schema.QuotedName}.{QuotedName} CASCADE";
        }
    }
}
