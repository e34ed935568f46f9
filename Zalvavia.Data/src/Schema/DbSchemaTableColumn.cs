/*
 * Abstract base for a table column definition: data type, length, nullability, identity flag and
 * default value. Subclasses supply DDL to create, drop and alter the column, plus its definition
 * fragment. TableColumnDefaultValueComparer compares default-value text without regard to case.
 * Before comparing, it peels outer parentheses and cuts off everything from the first '::' onward.
 */
using System;
using System.Collections;
using System.Collections.Generic;


namespace Zalvavia.Data.Schema
{
    [ObjectType(DbSchemaObjectType.TableColumn)]
    public abstract class DbSchemaTableColumn : DbSchemaBase
    {
        protected string _DefaultValue;


        #region DDL

        public abstract IEnumerable<string> GetDdlCreate();
        public abstract IEnumerable<string> GetDdlDrop();
        public abstract IEnumerable<string> GetDdlAlter(DbSchemaBase oldObject);

        internal abstract string GetDefinitionDdl();

        #endregion


        [ObjectProperty(false)]
        public int Ordinal { get; internal set; }
        
        [ObjectProperty]
        public string DataType { get; internal set; }
        [ObjectProperty]
        public int Length { get; set; }
        [ObjectProperty]
        public bool IsNullable { get; internal set; }
        [ObjectProperty]
        public bool IsIdentity { get; internal set; }

        [ObjectProperty(false)]
        public abstract string DataTypeDdl { get; internal set; }

        [ObjectProperty]
        public abstract string DefaultValue { get; internal set; }

        public abstract System.Type CLRType { get; }


        protected DbSchemaTableColumn()
        {
        }
    }

    
    public class TableColumnDefaultValueComparer : IEqualityComparer
    {
        public bool Equals(object x, object y)
        {
            return String.Equals(Normalize(x), Normalize(y), StringComparison.InvariantCultureIgnoreCase);
        }

        public int GetHashCode(object obj)
        {
            string s = Normalize(obj);
            // The hash uses the same case-insensitive invariant-culture rule as Equals, applied to
            // the normalized text, so values that compare equal hash alike.
            return (s != null) ? StringComparer.InvariantCultureIgnoreCase.GetHashCode(s) : 0;
        }


        /// <summary>
        /// Example: '((0))' becomes '0', and "'abc'::text" becomes "'abc'". Unlike
        /// PredicateComparer, this does not trim whitespace and keeps square brackets. Any
        /// non-string input normalizes to null.
        /// </summary>
        private string Normalize(object input)
        {
            string s = input as string;
            if (s == null)
                return null;

            while (s.StartsWith("(") && s.EndsWith(")"))
                s = s.Substring(1, s.Length - 2);

            if (s.IndexOf("::") >= 0)
                s = s.Substring(0, s.IndexOf("::"));

            return s;
        }
    }
}
