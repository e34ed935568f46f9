/*
 * Plugs SQL Server into the provider-neutral layer: the factory, built on the SqlClientFactory
 * singleton, hands out the SQL Server dialect, bulk copy, parameter factory and instance info. The
 * instance info reads schema names over a connection the caller has already opened. The parameter
 * factory turns nulls into DBNull and copies parameter shapes from templates that are either
 * derived from the server or read from a data reader's schema.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Microsoft.Data.SqlClient;
using Zalvavia.Data.Profiling;
using Zalvavia.Data.Providers.Postgres.Profiling;

namespace Zalvavia.Data.Providers.MsSql
{
    /// <summary>
    /// Microsoft SQL Server provider factory (Microsoft.Data.SqlClient), provider alias "MsSql".
    /// </summary>
    public sealed class MsSqlExtProviderFactory : DbExtProviderFactory
    {
        /// <summary>
        /// Each factory instance creates its dialect once, and the dialect supplies the bracket
        /// quoting used, for example, for the bulk copy's destination table.
        /// </summary>
        public override DbSqlDialect Sql { get; } = new MsSqlDialect();

        public MsSqlExtProviderFactory() : base(SqlClientFactory.Instance)
        {
        }

        public override DbProvider Provider => DbProvider.MsSql;

        public override DbBulkCopy CreateBulkCopy()
        {
            return new MsSqlBulkCopy();
        }

        public override DbParameterFactory CreateParameterFactory(string connectionString)
        {
            return new MsSqlParameterFactory(connectionString);
        }

        public override DbInstanceInfo CreateInstanceInfo()
        {
            return new MsSqlInstanceInfo();
        }

        /// <summary>
        /// SQL Server has no code profiler here either: PostgreSQL's profiler does nothing.
        /// </summary>
        public override DbProfiler CreateProfiler(string schemaName)
        {
            return new PostgresProfiler(schemaName);
        }
    }

    class MsSqlInstanceInfo : DbInstanceInfo
    {
        public override string GetDefaultSchemaName(DbConnection connection)
        {
            if (connection == null) throw new ArgumentNullException(nameof(connection));

            using var command = connection.CreateCommand();
            // SCHEMA_NAME() with no argument gives the caller's default schema, e.g. dbo; a NULL
            // result comes back as null.
            command.CommandText = "SELECT SCHEMA_NAME()";
            return command.ExecuteScalar()?.ToString();
        }

        /// <summary>
        /// Hides the system schemas (sys, INFORMATION_SCHEMA, guest) and those of the fixed
        /// database roles (db_owner ...).
        /// </summary>
        public override IEnumerable<string> GetSchemaNames(DbConnection connection)
        {
            // Every schema whose name starts with db_ is hidden, a user schema such as db_archive
            // included; all comparisons are case-sensitive.
            return GetAllSchemaNames(connection)
                .Where(n => n != "sys" && n != "INFORMATION_SCHEMA" && n != "guest" && !n.StartsWith("db_"));
        }

        public override IEnumerable<string> GetAllSchemaNames(DbConnection connection)
        {
            if (connection == null) throw new ArgumentNullException(nameof(connection));

            // The names are copied into a list while the reader is open, so the reader and the
            // command are closed before the caller enumerates the result.
            var result = new List<string>();
            using var command = connection.CreateCommand();
            command.CommandText = "SELECT name FROM sys.schemas";
            using (var reader = command.ExecuteReader())
            {
                while (reader.Read())
                {
                    result.Add(reader.GetString(0));
                }
            }

            return result;
        }
    }

    class MsSqlParameterFactory : DbParameterFactory
    {
        protected override DbExtProviderFactory Factory { get; }

        public MsSqlParameterFactory(string connectionString)
            : base(connectionString)
        {
            Factory = new MsSqlExtProviderFactory();
        }

        public override DbParameter CreateParameter(string name, object value)
        {
            // A null value is sent as DBNull.Value, because SqlClient treats a parameter whose
            // Value is null as not supplied.
            return new SqlParameter(name, value ?? DBNull.Value);
        }

        protected override void DeriveParameters(DbCommand command)
        {
            // The cast accepts only a SqlCommand; SqlClient fills its Parameters from the server's
            // stored-procedure definition, which needs an open connection.
            SqlCommandBuilder.DeriveParameters((SqlCommand)command);
        }

        protected override DbParameter[] CreateTableParameters(DbDataReader dataReader)
        {
            // Builds one parameter per column of the reader's schema table, in column order; for
            // SqlClient, ProviderType holds the SqlDbType value. For example, a column Name
            // nvarchar(50) NOT NULL gives ParameterName "Name", SqlDbType NVarChar, Size 50 and
            // IsNullable false.
            return (from DataRow schemaRow in dataReader.GetSchemaTable().Rows
                    orderby (int)schemaRow["ColumnOrdinal"]
                    select new SqlParameter
                    {
                        ParameterName = schemaRow["ColumnName"].ToString(),
                        SqlDbType = (SqlDbType)(int)schemaRow["ProviderType"],
                        Size = (int)schemaRow["ColumnSize"],
                        IsNullable = (bool)schemaRow["AllowDBNull"]
                    }).ToArray<DbParameter>();
        }

        protected override DbParameter CreateParameterFromTemplate(DbParameter template, string name, object value)
        {
            // Copies the template's type, size, nullability and direction under a new name and
            // value; the template must be a SqlParameter, such as those built above, or the cast
            // throws.
            return new SqlParameter
            {
                ParameterName = name,
                SqlDbType = ((SqlParameter)template).SqlDbType,
                Size = template.Size,
                IsNullable = template.IsNullable,
                Direction = template.Direction,
                Value = value ?? DBNull.Value
            };
        }
    }
}
