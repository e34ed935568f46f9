/*
 * Supplies the Postgres implementations behind the provider-neutral data layer: a factory that
 * wraps Npgsql's factory and creates the schema listing, parameter building, bulk copy and
 * profiling objects on demand. Commands come from Npgsql, and stored-procedure calls are rewritten
 * as SELECT statements over a function. The parameter factory builds Npgsql parameters from plain
 * names, from a data reader's column schema, or from a template parameter. When a template is
 * used, its type decides how DateTime values are labelled before they are sent.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Zalvavia.Data.Profiling;
using Zalvavia.Data.Providers.Postgres.Profiling;
using Npgsql;

namespace Zalvavia.Data.Providers.Postgres
{
    public sealed class PostgresExtProviderFactory : DbExtProviderFactory
    {
        /// <summary>
        /// The dialect is created once per factory; its ParameterPrefix ':' is used when
        /// stored-procedure calls are rewritten below.
        /// </summary>
        public override DbSqlDialect Sql { get; } = new PostgresSqlDialect();

        public PostgresExtProviderFactory() : base(NpgsqlFactory.Instance)
        {
        }

        public override DbProvider Provider => DbProvider.Postgres;

        public override DbCommand CreateCommand()
        {
            return new NpgsqlCommand();
        }

        public override DbCommand CreateCommand(DbConnection connection, string sqlStatement, DbParameter[]? parameters = null)
        {
            // The base class fills in connection, text and parameters; only the command type is
            // inspected here, so plain text commands pass through unchanged.
            var command = (NpgsqlCommand)base.CreateCommand(connection, sqlStatement, parameters);
            if (command.CommandType == CommandType.StoredProcedure)
            {
                command.CommandType = CommandType.Text;
                // Postgres functions are called by selecting from them with named arguments, so
                // the command type is switched to Text. For sqlStatement "get_orders" with
                // parameters customer_id and status the text becomes SELECT * FROM
                // get_orders(customer_id := :customer_id, status := :status); with no parameters
                // it becomes SELECT * FROM get_orders().
                command.CommandText = $"SELECT * FROM {sqlStatement}("
                                      + string.Join(", ", parameters?.Select(p => p.ParameterName + " := " + Sql.ParameterPrefix + p.ParameterName) ?? new string[0])
                                      + ")";
            }

            return command;
        }

        public override DbBulkCopy CreateBulkCopy()
        {
            return new PostgresBulkCopy();
        }

        public override DbParameterFactory CreateParameterFactory(string connectionString)
        {
            return new PostgresParameterFactory(connectionString);
        }

        public override DbInstanceInfo CreateInstanceInfo()
        {
            return new PostgresInstanceInfo();
        }

        public override DbProfiler CreateProfiler(string schemaName)
        {
            return new PostgresProfiler(schemaName);
        }
    }

    class PostgresInstanceInfo : DbInstanceInfo
    {
        public override string GetDefaultSchemaName(DbConnection connection)
        {
            // The connection is not consulted; every database reports "public".
            return "public";
        }

        public override IEnumerable<string> GetSchemaNames(DbConnection connection)
        {
            // Leaves out the system catalogs (every name starting with pg_, such as pg_catalog and
            // pg_toast) and information_schema, so only user schemas remain.
            return GetAllSchemaNames(connection)
                .Where(n => !n.StartsWith("pg_") && !n.Equals("information_schema"));
        }

        public override IEnumerable<string> GetAllSchemaNames(DbConnection connection)
        {
            if (connection == null)
            {
                throw new ArgumentNullException("connection");
            }

            var result = new List<string>();

            // Runs on the caller's connection, which must already be open; names come back in
            // whatever order the catalog returns them.
            DbCommand cmdSchemata = connection.CreateCommand();
            cmdSchemata.CommandText = @"SELECT nspname FROM pg_namespace";

            using (DbDataReader r = cmdSchemata.ExecuteReader())
            {
                while (r.Read())
                {
                    result.Add(r[0].ToString()!);
                }
            }

            return result;
        }
    }

    class PostgresParameterFactory : DbParameterFactory
    {
        protected override DbExtProviderFactory Factory { get; }

        public PostgresParameterFactory(string connectionString)
            : base(connectionString)
        {
            // The base class reaches Postgres-specific services through this property; each
            // parameter factory gets its own provider factory instance.
            Factory = new PostgresExtProviderFactory();
        }

        public override DbParameter CreateParameter(string name, object value)
        {
            return new NpgsqlParameter { ParameterName = name, Value = value };
        }

        protected override void DeriveParameters(DbCommand command)
        {
            // Asks the server for the routine's parameters; the command must be an NpgsqlCommand,
            // otherwise the cast throws.
            NpgsqlCommandBuilder.DeriveParameters((NpgsqlCommand)command);
        }

        protected override DbParameter[] CreateTableParameters(DbDataReader dataReader)
        {
            // Parameters follow the reader's column order, so an array index matches the column's
            // ordinal.
            return ((NpgsqlDataReader)dataReader).GetColumnSchema()
                .OrderBy(c => c.ColumnOrdinal)
                .Select(CreateTableParameter).ToArray();
        }

        /// <summary>
        /// Copies only the schema facts the reader reports; an unknown type, size or nullability
        /// keeps the NpgsqlParameter default.
        /// </summary>
        DbParameter CreateTableParameter(Npgsql.Schema.NpgsqlDbColumn column)
        {
            var param = new NpgsqlParameter
            {
                ParameterName = column.ColumnName
            };

            if (column.NpgsqlDbType.HasValue)
            {
                param.NpgsqlDbType = column.NpgsqlDbType.Value;
            }

            if (column.ColumnSize.HasValue)
            {
                param.Size = column.ColumnSize.Value;
            }

            if (column.AllowDBNull.HasValue)
            {
                param.IsNullable = column.AllowDBNull.Value;
            }

            return param;
        }

        protected override DbParameter CreateParameterFromTemplate(DbParameter template, string name, object? value)
        {
            // The template must come from Npgsql; its NpgsqlDbType both types the new parameter
            // and chooses how the value is adapted.
            var templateParam = (NpgsqlParameter)template;

            return new NpgsqlParameter
            {
                ParameterName = name,
                NpgsqlDbType = templateParam.NpgsqlDbType,
                Size = template.Size,
                IsNullable = template.IsNullable,
                Direction = template.Direction,
                Value = AdaptValue(templateParam.NpgsqlDbType, value)
            };
        }

        object AdaptValue(NpgsqlTypes.NpgsqlDbType dbType, object? value)
        {
            if (value is null)
            {
                // A null value becomes DBNull so the parameter is sent as SQL NULL.
                return DBNull.Value;
            }

            switch (dbType)
            {
                // DateTime values get their Kind set to match the column. Npgsql checks the Kind:
                // Timestamp takes Unspecified and TimestampTz takes Utc. A local value is converted
                // to UTC for TimestampTz; any other value is only relabelled.
                case NpgsqlTypes.NpgsqlDbType.Timestamp:
                    return AdaptDateTime(value, DateTimeKind.Unspecified);
                case NpgsqlTypes.NpgsqlDbType.TimestampTz:
                    return AdaptDateTime(value, DateTimeKind.Utc);
                default:
                    return value;
            }
        }

        object AdaptDateTime(object value, DateTimeKind kind)
        {
            if (value is DateTime dt)
            {
                // Example for TimestampTz: a Local 10:00 on a machine at UTC+2 becomes 08:00
                // labelled Utc, while an Unspecified 10:00 stays 10:00 and only gains the Utc
                // label. For Timestamp the clock time is never shifted.
                return DateTime.SpecifyKind(kind == DateTimeKind.Utc && dt.Kind == DateTimeKind.Local ? dt.ToUniversalTime() : dt, kind);
            }

            // Values that are not DateTime, such as a string bound to a timestamp column, pass
            // through unchanged.
            return value;
        }
    }
}
