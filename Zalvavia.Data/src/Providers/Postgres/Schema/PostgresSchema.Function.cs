/*
 * Models a PostgreSQL function or procedure whose full CREATE text is kept in Code, and derives
 * the compared properties from that text: the body between the outer dollar-quote markers, the
 * input parameter list and the return type. Parameter lists and return types take one path: a
 * bracket matcher isolates the list, NormalizeParameters drops blank and comment lines and splits
 * on commas, and each piece is lowercased with type aliases, lengths and casts normalized. As a
 * result, equivalent declarations spelled differently compare equal.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using Zalvavia.Data.Schema;

namespace Zalvavia.Data.Providers.Postgres.Schema
{
    [ObjectType(DbSchemaObjectType.Function)]
    [ObjectType(DbSchemaObjectType.Procedure)]
    public class PostgresSchemaFunction : DbSchemaCodeObject
    {
        [ObjectProperty(false)]
        public override string Code
        {
            get;
            set;
        }

        [ObjectProperty(CustomComparerType = typeof(CodeBodyComparer))]
        public override string CodeBody
        {
            get
            {
                // The pattern cannot cross a line break, so each match runs from a dollar sign to
                // the last one on its line. The body is the text between the end of the first
                // match and the start of the last. With '$BODY$' ending the header line and
                // starting the closing line, the body is everything in between, line breaks
                // included. Fewer than two matches gives null.
                MatchCollection parts = Regex.Matches(Code, @"\$.*\$");
                if (parts.Count >= 2)
                {
                    Match firstPart = parts[0];
                    Match lastPart = parts[parts.Count - 1];
                    return Code.Substring(firstPart.Index + firstPart.Length, lastPart.Index - firstPart.Index - firstPart.Length);
                }
                else
                {
                    return null;
                }
            }
            protected set	// Required for deserialization.
            {
            }
        }

        [ObjectProperty]
        public string InputParameters
        {
            get
            {
                if (String.IsNullOrEmpty(Code))
                {
                    return null;
                }

                int startIndex = Code.IndexOf("(");
                if (startIndex < 0)
                {
                    return null;
                }

                // Searching starts just after the first '(' in Code, so endIndex is the list's
                // length. Empty brackets give 0, so 'f()' yields null, just like code without
                // brackets.
                int endIndex = GetClosingBracketIndex(Code.Substring(startIndex + 1));
                if (endIndex < 1)
                {
                    return null;
                }

                return NormalizeParameters(Code.Substring(startIndex + 1, endIndex));
            }
            set		// Required for deserialization.
            {
            }
        }

        [ObjectProperty(CustomComparerType = typeof(PostgresSchemaFunctionReturnValueComparer))]
        public string ReturnValue
        {
            get
            {
                if (String.IsNullOrEmpty(Code))
                {
                    return null;
                }

                // The search is case-sensitive, and 7 skips the keyword 'RETURNS' itself.
                int index = Code.IndexOf("RETURNS");
                if (index < 0)
                {
                    return null;
                }

                string returnValue = Code.Substring(index + 7).Trim();

                if (returnValue.StartsWith("TABLE", StringComparison.OrdinalIgnoreCase))
                {
                    int startIndex = returnValue.IndexOf("(");
                    if (startIndex < 0)
                    {
                        return null;
                    }

                    int endIndex = GetClosingBracketIndex(returnValue.Substring(startIndex + 1));
                    if (endIndex < 1)
                    {
                        return null;
                    }

                    return NormalizeParameters(returnValue.Substring(startIndex + 1, endIndex));
                }
                else
                {
                    // A scalar type is read up to its line end; if RETURNS sits on the last line
                    // of Code, the result is null. Text from 'LANGUAGE' on is cut, so 'RETURNS
                    // integer LANGUAGE sql' yields 'int'.
                    int endIndex = returnValue.IndexOfAny(new[] { '\r', '\n' });
                    if (endIndex < 0)
                    {
                        return null;
                    }

                    returnValue = returnValue.Substring(0, endIndex);

                    endIndex = returnValue.IndexOf("LANGUAGE");
                    if (endIndex >= 0)
                    {
                        returnValue = returnValue.Substring(0, endIndex);
                    }

                    return NormalizeParameters(returnValue);
                }
            }
            set		// Required for deserialization.
            {
            }
        }

        /// <summary>
        /// Returns the index of the ')' that closes a bracket opened just before the input,
        /// skipping nested pairs, or -1 if it never closes. For 'a int, b numeric(10,2)) RETURNS'
        /// the inner pair raises and lowers the depth, and 22 is returned.
        /// </summary>
        private int GetClosingBracketIndex(string input)
        {
            int depth = 0;
            for (int i = 0; i < input.Length; i++)
            {
                if (input[i] == '(')
                {
                    depth++;
                }
                else if (input[i] == ')')
                {
                    if (depth == 0)
                    {
                        return i;
                    }
                    else
                    {
                        depth--;
                    }
                }
            }
            return -1;
        }

        /// <summary>
        /// Kept lines are appended untrimmed and without a separator, so a declaration split over
        /// lines is rejoined. The whole text is then split on every comma, and each piece is
        /// normalized and rejoined with ', '.
        /// </summary>
        private string NormalizeParameters(string input)
        {
            if (input == null)
            {
                return null;
            }

            StringBuilder sb = new StringBuilder();
            using (StringReader rdr = new StringReader(input))
            {
                while (true)
                {
                    string line = rdr.ReadLine();
                    if (line == null)
                    {
                        break;
                    }

                    string lineTrimmed = line.Trim(new[] { ' ', '\r', '\n', '\t' });
                    if (lineTrimmed == String.Empty)
                    {
                    }
                    else if (lineTrimmed.StartsWith("--"))
                    {
                        // Ignore comments completely.
                    }
                    else
                    {
                        sb.Append(line);
                    }
                }
            }

            return String.Join(", ", sb.ToString().Split(new[] { ',' }).Select(NormalizeParameter));
        }

        /// <summary>
        /// Tokens are split on spaces and tabs. Tokens before a case-insensitive 'default' form the
        /// name and type, and those after it form the default value. For p_name varchar(50) DEFAULT
        /// 'x'::text the result is p_name varchar DEFAULT 'x'.
        /// </summary>
        private string NormalizeParameter(string input)
        {
            string[] parts = (from p in input.Split(new[] { ' ', '\t' })
                              where !String.IsNullOrWhiteSpace(p)
                              select p).ToArray();

            // "default" and everything afterwards is considered part of the parameter declaration.
            string[] partsWithoutDefault = parts.TakeWhile(p => !String.Equals(p, "default", StringComparison.OrdinalIgnoreCase)).ToArray();

            string result = NormalizeParameterCore(partsWithoutDefault);
            // Removes bracketed digit lengths such as (50) or (), so varchar(50) and varchar
            // compare equal.
            result = Regex.Replace(result, @"\(\d*\)", "");

            if (partsWithoutDefault.Length < parts.Length)
            {
                // The + 1 skips the 'default' token itself, and the remaining tokens are rejoined
                // with single spaces.
                string defaultParameterDeclaration = NormalizeParameterDefault(String.Join(" ", parts.Skip(partsWithoutDefault.Length + 1)));
                return result + " DEFAULT " + defaultParameterDeclaration;
            }
            else
            {
                return result;
            }
        }

        private string NormalizeParameterCore(string[] parts)
        {
            // The last token is the type. When it is written as table.column%type, it is replaced
            // by that column's DataType from the loaded schema. The lookup uses the last two
            // dot-separated segments with double quotes trimmed; if the table or column isn't
            // found, the reference stays as written.
            string lastPart = parts.Last();
            if (lastPart.EndsWith("%type", StringComparison.OrdinalIgnoreCase))
            {
                string[] identifierParts = lastPart.Substring(0, lastPart.Length - "%type".Length).Split('.');
                if (identifierParts.Length > 1)
                {
                    string tableName = identifierParts[identifierParts.Length - 2].Trim('"');
                    string columnName = identifierParts[identifierParts.Length - 1].Trim('"');

                    DbSchemaTable table;
                    DbSchemaTableColumn column;
                    if (Schema.Tables.TryGetValue(tableName, out table) && table.Columns.TryGetValue(columnName, out column))
                    {
                        parts = parts.Take(parts.Length - 1).Concat(new string[] { column.DataType }).ToArray();
                    }
                }
            }

            // Convert "setof schema.table" to "setof table".
            if (parts.Length == 2 &&
                "setof".Equals(parts[0], StringComparison.OrdinalIgnoreCase) &&
                parts[1].IndexOf(Schema.Name, StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // The schema name is matched as a case-insensitive substring anywhere in the
                // second token, and only the text after its last dot is kept.
                parts = new[]
                {
                    parts[0],
                    parts[1].Split('.').Last()
                };
            }

            return NormalizeDataType(String.Join(" ", parts).ToLowerInvariant());
        }

        private string NormalizeDataType(string input)
        {
            // Replacements run in order on the whole lowercased string, so order matters:
            // 'character varying' must become 'varchar' before 'character' becomes 'char', or it
            // would end as 'char varying'. Likewise, 'timestamp without time zone' ends as
            // 'timestamp'.
            return input
                .Replace("bigint", "int8")
                .Replace("bigserial", "serial8")
                .Replace("bit varying", "varbit")
                .Replace("boolean", "bool")
                .Replace("character varying", "varchar")
                .Replace("character", "char")
                .Replace("bpchar", "char")
                .Replace("double precision", "float8")
                .Replace("integer", "int")
                .Replace("int4", "int")
                .Replace("numeric", "decimal")
                .Replace("real", "float4")
                .Replace("smallint", "int2")
                .Replace("serial2", "smallserial")
                .Replace("serial4", "serial")
                .Replace(" without time zone", "")
                .Replace("timetz", "time with time zone")
                .Replace("timestamptz", "timestamp with time zone");
        }

        private string NormalizeParameterDefault(string input)
        {
            // Strips a cast suffix, so 'abc'::character varying becomes 'abc'. An index of -1 (no
            // cast) or 0 (text starting with '::') keeps the whole text, and both cases are
            // lowercased.
            int index = input.IndexOf("::");
            if (index <= 0)
            {
                return input.ToLowerInvariant();
            }
            else
            {
                return input.Substring(0, index).ToLowerInvariant();
            }
        }

        public override IEnumerable<string> GetDdlCreate()
        {
            yield return Code;
        }

        public override IEnumerable<string> GetDdlDrop()
        {
            yield return String.Format("DROP {0} IF EXISTS {1}.{2}", DdlTypeName, Schema.QuotedName, QuotedName);
        }
    }

    /// <summary>
    /// Compares return types case-insensitively and counts a null on either side as equal. A
    /// function whose return type could not be parsed therefore never differs on this property.
    /// </summary>
    public class PostgresSchemaFunctionReturnValueComparer : IEqualityComparer
    {
        public bool Equals(object x, object y)
        {
            if (x == null || y == null)
            {
                return true;
            }

            return String.Equals(x as string, y as string, StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(object obj)
        {
            return obj == null ? 0 : (obj as string)?.GetHashCode() ?? 0;
        }
    }
}
