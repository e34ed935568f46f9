using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;

namespace Zalvavia.Data
{
    /// <summary>
    /// Factory for creating DbProvider specific data parameters and data parameter details
    /// </summary>
    public abstract class DbParameterFactory
    {
        private readonly string _connectionString;
        /// <summary>
        /// Create a new instance
        /// </summary>
        /// <param name="connectionString">Dbprovider connectionstring used to retieve schema for tables and procedures</param>
        protected DbParameterFactory(string connectionString)
        {
            _connectionString = connectionString;
        }

        private readonly Dictionary<string, Dictionary<string, DbParameter>> _TableParameters = new Dictionary<string, Dictionary<string, DbParameter>>(StringComparer.OrdinalIgnoreCase);
        private readonly Dictionary<string, Dictionary<string, DbParameter>> _ProcedureParameters = new Dictionary<string, Dictionary<string, DbParameter>>(StringComparer.OrdinalIgnoreCase);

        /// <summary>
        /// Create a new data parameter template based on schema information in a table column
        /// </summary>
        /// <param name="tableName">Name of table</param>
        /// <param name="columnName">Name of column</param>
        /// <param name="parameterName">Name to give data parameter</param>
        /// <param name="value">Value to set,</param>
        /// <returns>initialized <code>DbParameter</code></returns>
        public DbParameter CreateTableParameter(string tableName, string columnName, string parameterName, object value)
        {
            // The cache key is the quoted, case-folded name, so "orders" and "[orders]" share one
            // entry when the casing folds them the same way.
            var providerTableName = GetQuotedName(tableName);
            // Lookup and first-time schema load happen under one lock, so concurrent callers for
            // the same table trigger only one schema query.
            DbParameter template;
            lock (_TableParameters)
            {
                if (!_TableParameters.ContainsKey(providerTableName))
                {
                    // The first request for a table opens a connection and reads its schema once;
                    // later calls reuse the cached templates for the life of this factory.
                    _TableParameters[providerTableName] = GetTableParameters(providerTableName).ToDictionary(p => p.ParameterName, StringComparer.OrdinalIgnoreCase);
                }
                // Column names are matched case-insensitively against the template names produced
                // by CreateTableParameters.
                if (!_TableParameters[providerTableName].ContainsKey(columnName))
                {
                    throw new Exception("Unknown column " + providerTableName + "." + columnName);
                }
                template = _TableParameters[providerTableName][columnName];
            }
            // The template is read inside the lock; entries are only ever added, never removed,
            // so the reference stays valid.
            return CreateParameterFromTemplate(template, GetParameterKey(parameterName), value);
        }

        /// <summary>
        /// Create a new data parameter based on stored procedure parameter schema
        /// </summary>
        /// <param name="procedureName">Name of the stored procedure</param>
        /// <param name="parameterName">ordinal or name of the parameter</param>
        /// <param name="value">Value to set</param>
        /// <returns>initialized <code>DbParameter</code></returns>
        public DbParameter CreateProcedureParameter(string procedureName, string parameterName, object value)
        {
            var providerProcedureName = GetQuotedName(procedureName);
            // Stripping the provider prefix lets callers pass either "@id" or "id" and hit the
            // same cached key.
            var providerParameterName = GetParameterKey(parameterName);
            DbParameter template;
            lock (_ProcedureParameters)
            {
                if (!_ProcedureParameters.ContainsKey(providerProcedureName))
                {
                    // Derived procedure parameters are keyed without their prefix, matching how
                    // the caller's name was normalised above.
                    _ProcedureParameters[providerProcedureName] = GetProcedureParameters(providerProcedureName).ToDictionary(p => GetParameterKey(p.ParameterName), StringComparer.OrdinalIgnoreCase);
                }
                if (!_ProcedureParameters[providerProcedureName].ContainsKey(providerParameterName))
                {
                    throw new Exception("Unknown parameter " + providerProcedureName + "." + providerParameterName);
                }
                template = _ProcedureParameters[providerProcedureName][providerParameterName];
            }
            // The new parameter is named without the provider prefix, unlike the table case which
            // also strips it via GetParameterKey.
            return CreateParameterFromTemplate(template, providerParameterName, value);

        }

        /// <summary>
        /// Create new data parameter 
        /// </summary>
        /// <param name="name">Name of parameter to create</param>
        /// <param name="value">Value to set</param>
        /// <returns>Initialized <code>DbParameter</code></returns>
        public abstract DbParameter CreateParameter(string name, object value);
        /// <summary>
        /// Factory to create DbProvider specific classes
        /// </summary>
        protected abstract DbExtProviderFactory Factory { get; }

        /// <summary>
        /// Derive parameters for a stored procedure
        /// </summary>
        /// <param name="command">Command to retrieve parameters for</param>
        protected abstract void DeriveParameters(DbCommand command);
        /// <summary>
        /// Create set of data parameters from data reader result (schema only) 
        /// </summary>
        /// <param name="dataReader">Reader opened for schema only</param>
        /// <returns>Initialized data parameters</returns>
        protected abstract DbParameter[] CreateTableParameters(DbDataReader dataReader);
        /// <summary>
        /// Create a new parameter from a template
        /// </summary>
        /// <param name="template">Template to copy</param>
        /// <param name="name">Name of new parameter</param>
        /// <param name="value">Value to set</param>
        /// <returns>initialized <code>DbParameter</code></returns>
        protected abstract DbParameter CreateParameterFromTemplate(DbParameter template, string name, object value);

        /// <summary>
        /// Get list of template parameters for a database table 
        /// </summary>
        /// <param name="tableName">Name of the database table to inspect</param>
        /// <returns>Sequence of template data parameters</returns>
        protected virtual IEnumerable<DbParameter> GetTableParameters(string tableName)
        {
            try
            {
                using (DbConnection provider = Factory.CreateConnection())
                {
                    provider.ConnectionString = _connectionString;
                    var command = provider.CreateCommand();
                    // The table name arrives already quoted by GetQuotedName; SchemaOnly below
                    // means no rows are fetched, only column metadata.
                    command.CommandText = string.Format("SELECT * FROM {0}", tableName);
                    provider.Open();
                    using (DbDataReader reader = command.ExecuteReader(CommandBehavior.SchemaOnly))
                    {
                        // Templates must be fully built before the reader and connection are
                        // disposed at the end of these using blocks.
                        return CreateTableParameters(reader);
                    }

                }
            }
            catch (Exception e)
            {
                // The original exception is flattened into the message; its type and stack trace
                // are not kept.
                throw new Exception("Failed to retrieve parameters for table " + tableName + ": " + e.Message);
            }
        }

        private IEnumerable<DbParameter> GetProcedureParameters(string procedureName)
        {
            try
            {
                using (DbConnection provider = Factory.CreateConnection())
                {
                    provider.ConnectionString = _connectionString;
                    var command = provider.CreateCommand();
                    command.CommandText = procedureName;
                    command.CommandType = CommandType.StoredProcedure;
                    provider.Open();
                    // Parameters are derived while the connection is open, because derivation
                    // queries the server.
                    DeriveParameters(command);
                    return command.Parameters.Cast<DbParameter>();
                }
            }
            catch (Exception e)
            {
                throw new Exception("Failed to retrieve parameters for stored procedure " + procedureName + ": " + e.Message);
            }
        }

        /// <summary>
        /// Get the name (without provider specific formatting)
        /// </summary>
        /// <param name="parameterName">name to format</param>
        /// <returns>Formatted name</returns>
        private string GetParameterKey(string parameterName)
        {
            // Names without the prefix are returned unchanged, so the method is idempotent.
            if (!parameterName.StartsWith(Factory.Sql.ParameterPrefix))
            {
                return parameterName;
            }
            return parameterName.Substring(Factory.Sql.ParameterPrefix.Length);
        }

        /// <summary>
        /// Get the name surrounded by the provider specific quoted identifiers
        /// </summary>
        /// <param name="name">Table or column name to quote</param>
        /// <returns>Quoted name</returns>
        /// <remarks>When <code>DbSqlDialect.EntityCasing</code> is lower or upper the unquoted parts of the name are folded accordingly</remarks>
        public string GetQuotedName(string name)
        {
            // Splits a dotted name such as schema.table; each part is quoted and case-folded
            // unless it already carries the provider delimiters.
            int current = 0;
            int start = -1;
            List<string> names = new List<string>();
            while (true)
            {
                if (name.Substring(current).StartsWith(Factory.Sql.StartDelimiter))
                {
                    // Search starts after the opening delimiter so a start and end delimiter that
                    // are the same character are not matched to each other.
                    start = name.IndexOf(Factory.Sql.EndDelimiter, current + 1);
                    if (start < 0)
                    {
                        throw new Exception("Invalid entity name: " + name);
                    }
                    // An already-delimited part is kept verbatim, including its delimiters, and is
                    // not case-folded.
                    names.Add(name.Substring(current, start - current + 1));
                    if (name.Length == start + 1)
                    {
                        break;
                    }
                    // After a quoted part only a dot or the end of the name is allowed; e.g.
                    // "[a]x" is rejected.
                    if (name.Substring(start + 1, 1) != ".")
                    {
                        throw new Exception("Invalid entity name: " + name);
                    }
                    // Skips the closing delimiter and the dot.
                    current = start + 2;
                    continue;
                }

                start = name.IndexOf(".", current);
                if (start < 0)
                {
                    // Last unquoted part; an empty remainder (name ending in ".") becomes an empty
                    // quoted identifier.
                    names.Add(Factory.Sql.ToQuotedEntity(name.Substring(current)));
                    break;
                }
                names.Add(Factory.Sql.ToQuotedEntity(name.Substring(current, start - current)));
                current = start + 1;
            }
            return string.Join(".", names.ToArray());
        }
    }
}
