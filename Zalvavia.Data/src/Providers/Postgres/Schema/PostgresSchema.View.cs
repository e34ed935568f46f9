/*
 * Represents a PostgreSQL view or other code object whose source is split on assignment into a
 * leading comment header and a body. GetDdlCreate rebuilds a CREATE OR REPLACE statement from the
 * body, optionally preceded by the header. GetDdlAlter reuses that statement whenever the object
 * differs from the old one.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Zalvavia.Data.Schema;

namespace Zalvavia.Data.Providers.Postgres.Schema
{
    [ObjectType(DbSchemaObjectType.View)]
    public class PostgresSchemaView : DbSchemaCodeObject
    {
        public override IEnumerable<string> GetDdlCreate()
        {
            StringBuilder sb = new StringBuilder();

            // The header is written only when the schema asks for code comments, and it is
            // followed by a blank line.
            if (Schema.ScriptIncludeCodeComments && !String.IsNullOrEmpty(CodeHeader))
            {
                sb.AppendLine(CodeHeader);
                sb.AppendLine();
            }

            sb.AppendFormat("CREATE OR REPLACE {0} {1}.{2}", DdlTypeName, Schema.QuotedName, QuotedName);

            if (ObjectType == DbSchemaObjectType.View)
            {
                // Only the first non-empty line is checked: if the body already starts with AS, no
                // extra AS is added. Lines are split on CRLF, LF or CR.
                foreach (string line in CodeBody.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    string lineTrimmed = line.Trim();
                    if (!String.IsNullOrEmpty(lineTrimmed))
                    {
                        // Appending a space lets a line that is exactly 'AS' match, while a line
                        // starting with 'ASSIGNED' does not.
                        if ((lineTrimmed + " ").StartsWith("AS ", StringComparison.OrdinalIgnoreCase))
                        {
                            break;
                        }
                        else
                        {
                            sb.Append(" AS");
                            break;
                        }
                    }
                }
            }
            else
            {
                sb.Append(" AS");
            }
            sb.AppendLine();
            sb.Append(CodeBody);

            yield return sb.ToString();
        }

        public override IEnumerable<string> GetDdlAlter(DbSchemaBase oldObject)
        {
            if (!Equals(oldObject))
            {
                // A difference is applied by re-running the whole CREATE OR REPLACE statement
                // rather than a targeted change.
                return GetDdlCreate();
            }
            else
            {
                return Enumerable.Empty<string>();
            }
        }

        public override IEnumerable<string> GetDdlDrop()
        {
            yield return $"DROP VIEW IF EXISTS {Schema.QuotedName}.{QuotedName} CASCADE";
        }

        private void ParseCode(string code)
        {
            using (StringReader rdr = new StringReader(code))
            {
                StringBuilder codeHeader = new StringBuilder();
                StringBuilder codeBody = new StringBuilder();
                bool header = true;
                string line = rdr.ReadLine();
                while (line != null)
                {
                    if (header)
                    {
                        if (line.Trim().StartsWith("/*"))
                        {
                            // Multi-line comment.
                            while (line != null && !line.Trim().EndsWith("*/"))
                            {
                                codeHeader.AppendLine(line);
                                line = rdr.ReadLine();
                            }
                            if (line != null)
                            {
                                codeHeader.AppendLine(line);
                            }
                        }
                        else if (line.Trim().StartsWith("--") || line.Trim() == String.Empty)
                        {
                            codeHeader.AppendLine(line);
                        }
                        else
                        {
                            header = false;
                            codeBody.AppendLine(line.TrimEnd());
                        }
                    }
                    else
                    {
                        codeBody.AppendLine(line.TrimEnd());
                    }

                    line = rdr.ReadLine();
                }

                // Both parts are trimmed of spaces and line breaks at their ends, but not of tabs.
                CodeHeader = codeHeader.ToString().Trim(new[] { ' ', '\r', '\n' });
                CodeBody = codeBody.ToString().Trim(new[] { ' ', '\r', '\n' });
            }
        }

        [ObjectProperty(false)]
        public override string Code
        {
            get
            {
                return base.Code;
            }
            set
            {
                ParseCode(value);
            }
        }
    }
}
