/*
 * Abstract base for a table's index definitions, holding storage, uniqueness, a primary-key flag
 * and a map of columns that ignores case. Subclasses supply the create and drop DDL, and alter
 * drops and then recreates whenever the two indexes differ. PredicateComparer compares text
 * loosely, ignoring case, outer parentheses, surrounding whitespace and square brackets.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace Zalvavia.Data.Schema
{
    [ObjectType(DbSchemaObjectType.Index)]
    public abstract class DbSchemaIndex : DbSchemaBase
    {
        #region DDL

        public abstract IEnumerable<string> GetDdlCreate();
        public abstract IEnumerable<string> GetDdlDrop();

        public virtual IEnumerable<string> GetDdlAlter(DbSchemaBase oldObject)
        {
            if (!Equals(oldObject))
                return GetDdlDrop().Concat(GetDdlCreate());

            return Enumerable.Empty<string>();
        }

        #endregion

        [ObjectProperty(false)]
        public string Storage { get; internal set; }
        [ObjectProperty]
        public bool IsUnique { get; internal set; }
        [ObjectProperty]
        public bool IsPrimaryKey { get; internal set; }

        #region Related Objects

        [ObjectType(DbSchemaObjectType.IndexColumn)]
        public Dictionary<string, DbSchemaIndexColumn> Columns { get; internal set; }

        #endregion


        protected DbSchemaIndex()
        {
            Columns = new Dictionary<string, DbSchemaIndexColumn>(StringComparer.OrdinalIgnoreCase);
        }
    }


    public class PredicateComparer : System.Collections.IEqualityComparer
    {
        public bool Equals(object x, object y)
        {
            // Non-string arguments become null through 'as', so they compare equal to each other
            // and to blank strings.
            return String.Equals(Strip(x as string), Strip(y as string), StringComparison.OrdinalIgnoreCase);
        }

        public int GetHashCode(object obj)
        {
            return Strip(obj as string)?.GetHashCode() ?? 0;
        }


        /// <summary>
        /// Example: ' (([Active] = 1)) ' is trimmed, then both layers of parentheses are peeled to
        /// give '[Active] = 1', then the brackets are removed to give 'Active = 1'. Blank input, or
        /// input made only of parentheses such as '()', returns null.
        /// </summary>
        private string Strip(string input)
        {
            if (String.IsNullOrWhiteSpace(input))
                return null;

            string s = input.Trim();
            while (s.StartsWith("(") && s.EndsWith(")"))
                s = s.Substring(1, s.Length - 2).Trim();

            s = s.Replace("[", String.Empty).Replace("]", String.Empty);
            return (!String.IsNullOrWhiteSpace(s)) ? s : null;
        }
    }
}
