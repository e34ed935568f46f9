/*
 * Adds extension helpers for querying tables and converting values. ReadTableValues and
 * ProcessTableValues both go through GetTableValueReader. It builds SELECT text from the table,
 * column and ordering names, turns the where dictionary into AND-joined conditions with one
 * parameter per non-null value, and runs the result through the connector. The remaining members
 * are small standalone conversions: provider type names read by reflection, column sizes from the
 * reader's schema table, enum parsing, provider lookup, XML attribute defaults and DateTime kind
 * relabeling.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Reflection;
using System.Xml.Linq;

namespace Zalvavia.Data
{
    /// <summary>
    /// Generic extensions for framework data access.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// Reads table values based on simple selections.
        /// </summary>
        /// <param name="connector">Database connection wrapper.</param>
        /// <param name="tableName">Name of table to query.</param>
        /// <param name="selectField">Name of the field to select.</param>
        /// <param name="whereFields">Fields for optional where clause.</param>
        /// <param name="orderByFields">Optional fields for order-by clause.</param>
        /// <returns>Values of type <typeparamref name="T"/>.</returns>
        public static IEnumerable<T> ReadTableValues<T>(this DbConnector connector, string tableName, string selectField, Dictionary<string, object> whereFields, params string[] orderByFields)
        {
            // Selects a single column, so the projection reads ordinal 0. A DB null gives
            // default(T); otherwise Convert.ChangeType converts the value, e.g. an Int64 value of
            // 5 becomes 5 when T is int.
            return connector.ReadTableValues(tableName, [selectField], rec => !rec.IsDBNull(0) ? (T)Convert.ChangeType(rec[0], typeof(T)) : default(T), whereFields, orderByFields);
        }

        /// <summary>
        /// Reads table values based on simple selections.
        /// </summary>
        /// <param name="connector">Database connection wrapper.</param>
        /// <param name="tableName">Name of table to query.</param>
        /// <param name="selectFields">Names of fields to select.</param>
        /// <param name="projectFunc">Function to call to project a record from the reader to a type <typeparamref name="T"/>.</param>
        /// <param name="whereFields">Fields for optional where clause.</param>
        /// <param name="orderByFields">Optional fields for order-by clause.</param>
        /// <returns>Values of type <typeparamref name="T"/>.</returns>
        public static IEnumerable<T> ReadTableValues<T>(this DbConnector connector, string tableName, string[] selectFields, Func<IDataRecord, T> projectFunc, Dictionary<string, object> whereFields, params string[] orderByFields)
        {
            // The method is an iterator, so the reader is disposed once enumeration ends. Yielding
            // the record itself would hand out the reader object, so T must be a projected value
            // instead.
            if (typeof(IDataRecord).IsAssignableFrom(typeof(T)))
            {
                throw new ArgumentException("The data record needs to be projected in order to prevent access to disposed reader.", "projectFunc");
            }

            // Because of yield return, the query only runs when enumeration starts, and the reader
            // stays open until enumeration finishes or the enumerator is disposed.
            using (IDataReader reader = GetTableValueReader(connector, tableName, selectFields, whereFields, orderByFields))
            {
                while (reader.Read())
                {
                    yield return projectFunc(reader);
                }
            }
        }

        /// <summary>
        /// Runs immediately, unlike ReadTableValues, and hands each row to processAction while the
        /// reader is open. The record is only valid inside the callback.
        /// </summary>
        public static void ProcessTableValues(this DbConnector connector, string tableName, string[] selectFields, Action<IDataRecord> processAction, Dictionary<string, object> whereFields, params string[] orderByFields)
        {
            using (IDataReader reader = GetTableValueReader(connector, tableName, selectFields, whereFields, orderByFields))
            {
                while (reader.Read())
                {
                    processAction(reader);
                }
            }
        }

        private static IDataReader GetTableValueReader(this DbConnector connector, string tableName, string[] selectFields, Dictionary<string, object> whereFields, params string[] orderByFields)
        {
            // The table and column names are concatenated into the statement text as given; only
            // the where values become parameters.
            string cmd = "SELECT " + string.Join(", ", selectFields) + " FROM " + tableName;
            List<DbParameter> parameters = new List<DbParameter>();

            if (whereFields != null && whereFields.Count > 0)
            {
                List<string> whereStatements = new List<string>();
                int p = 0;

                foreach (string key in whereFields.Keys)
                { 
                    string column = key;
                    string oper = "=";
                    // The counter advances for every key, including null ones. For keys A=1,
                    // B=null, C=2 the parameters are p0 and p2.
                    string param = $"p{p++}";

                    // A key may hold an operator after the first space, e.g. "Age >=" gives column
                    // Age and operator >=. A key with no space uses =.
                    if (key.IndexOf(' ') >= 0)
                    {
                        column = key.Substring(0, key.IndexOf(' '));
                        oper = key.Substring(key.IndexOf(' ')).Trim();
                    }

                    // Null values produce no parameter. "=" turns into IS NULL and "not" turns
                    // into IS NOT NULL, both compared ignoring case; any other operator is kept as
                    // written before NULL.
                    if (whereFields[key] == null)
                    {
                        if (oper.Equals("=", StringComparison.OrdinalIgnoreCase))
                        {
                            oper = "IS";
                        }
                        else if (oper.Equals("not", StringComparison.OrdinalIgnoreCase))
                        {
                            oper = "IS NOT";
                        }

                        whereStatements.Add($"{column} {oper} NULL");
                    }
                    else
                    {
                        // The placeholder uses an @ prefix with the generated parameter name.
                        whereStatements.Add($"{column} {oper} @{param}");

                        // The connector's parameter factory builds the parameter from the table
                        // and column, so its type can come from that column.
                        parameters.Add(connector.ParameterFactory.CreateTableParameter(tableName, column, param, whereFields[key]));
                    }
                }

                // All conditions must hold, because they are joined only with AND.
                cmd += " WHERE " + string.Join(" AND ", whereStatements);
            }

            if (orderByFields != null && orderByFields.Length > 0)
            {
                cmd += " ORDER BY " + string.Join(", ", orderByFields);
            }

            // The parameters are passed in the same order as their placeholders appear.
            return connector.GetDataReader(cmd, parameters.ToArray());
        }

        /// <summary>
        /// Returns the provider-specific type enum as text, read by reflection, or an empty string
        /// for parameter types from other namespaces.
        /// </summary>
        public static string ProviderTypeName(this IDataParameter parameter)
        {
            Type pType = parameter.GetType();

            PropertyInfo pInfo = null;

            if (pType.Namespace.StartsWith("System.Data.SqlClient"))
            {
                pInfo = parameter.GetType().GetProperty("SqlDbType");
            }

            if (pType.Namespace.StartsWith("Oracle.DataAccess.Client"))
            {
                pInfo = parameter.GetType().GetProperty("OracleDbType");
            }

            return pInfo != null ? pInfo.GetValue(parameter, null).ToString() : string.Empty;
        }

        public static int GetDataTypeLength(this IDataReader reader, int ordinal)
        {
            try
            {
                // Finds the schema row whose ColumnOrdinal string equals the ordinal and parses
                // its ColumnSize. Any failure, such as no schema table, no matching row or a
                // non-numeric size, ends in the catch.
                return reader.GetSchemaTable().Rows.OfType<DataRow>().Where(r => r["ColumnOrdinal"].ToString() == ordinal.ToString()).Select(r => int.Parse(r["ColumnSize"].ToString())).First();
            }
            catch
            {
                // -1 marks a length that could not be found.
                return -1;
            }
        }

        public static T ToEnum<T>(this string s)
        {
            // Matching ignores case, e.g. "readonly" parses to ReadOnly; an unknown name throws
            // from Enum.Parse.
            return (T)Enum.Parse(typeof(T), s, true);
        }

        public static DbProvider Provider(this ConnectionStringSettings css)
        {
            // Looks up the registered extended factory by the settings' provider name or alias; an
            // unknown name throws from GetFactory.
            return DbExtProviderFactories.GetFactory(css.ProviderName).Provider;
        }

        public static string DefAttributeValue(this XElement element, string name, string defVal)
        {
            // Only a missing attribute gets defVal; an attribute that exists but is empty returns
            // an empty string.
            if (element.Attribute(name) == null)
            {
                return defVal;
            }

            return element.Attribute(name).Value;
        }

        public static DateTime AsUtc(this DateTime dt)
        {
            // Only the Kind label changes, not the ticks, e.g. 10:00 Local becomes 10:00 Utc with
            // no time conversion.
            return DateTime.SpecifyKind(dt, DateTimeKind.Utc);
        }

        public static DateTime? AsUtc(this DateTime? dt)
        {
            // Null passes through unchanged; otherwise the same relabeling as the non-nullable
            // overload applies.
            if (!dt.HasValue)
            {
                return null;
            }

            return DateTime.SpecifyKind(dt.Value, DateTimeKind.Utc);
        }

        public static DateTime AsUnspecified(this DateTime dt)
        {
            // Drops the Kind label while keeping the clock value, e.g. 10:00 Utc becomes 10:00
            // Unspecified.
            return DateTime.SpecifyKind(dt, DateTimeKind.Unspecified);
        }

        public static DateTime? AsUnspecified(this DateTime? dt)
        {
            if (!dt.HasValue)
            {
                return null;
            }

            return DateTime.SpecifyKind(dt.Value, DateTimeKind.Unspecified);
        }
    }
}
