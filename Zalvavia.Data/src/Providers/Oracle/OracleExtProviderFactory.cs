/*
 * Connects the library's provider abstraction to the managed Oracle client, using
 * OracleClientFactory for the standard ADO.NET objects. It supplies the Oracle dialect and command
 * defaults, plus the Oracle implementations of bulk copy, instance info, parameter factory and
 * profiler. Each Create method returns a new instance.
 */
using System.Data;
using System.Data.Common;
using Zalvavia.Data.Profiling;
using Zalvavia.Data.Providers.Oracle.Profiling;
using Oracle.ManagedDataAccess.Client;

namespace Zalvavia.Data.Providers.Oracle
{
    /// <summary>
    /// Managed Oracle provider factory.
    /// </summary>
    public sealed class OracleExtProviderFactory : DbExtProviderFactory
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="OracleExtProviderFactory"/> class.
        /// </summary>
        public OracleExtProviderFactory()
            : base(OracleClientFactory.Instance)
        {
        }

        /// <inheritdoc />
        public sealed override DbSqlDialect Sql { get; } = new OracleSqlDialect();

        /// <inheritdoc />
        public override DbProvider Provider
        {
            get { return DbProvider.Oracle; }
        }

        /// <inheritdoc />
        public override DbCommand CreateCommand()
        {
            // A fetch size of -1 makes the client fetch LOB and LONG data in full with each row.
            // Commands bind parameters by name by default.
            return new OracleCommand
                   {
                       InitialLOBFetchSize = -1, InitialLONGFetchSize = -1, BindByName = true
                   };
        }

        /// <inheritdoc />
        public override DbCommand CreateCommand(DbConnection connection, string sqlStatement, DbParameter[] parameters = null)
        {
            OracleCommand command = (OracleCommand)base.CreateCommand(connection, sqlStatement, parameters);

            // Without parameters, name binding is turned off.
            if (parameters == null || parameters.Length == 0) command.BindByName = false;

            // A bare COMMIT statement, in any letter case, is run as plain text.
            if (sqlStatement.ToUpper() == "COMMIT") command.CommandType = CommandType.Text;

            return command;
        }

        /// <inheritdoc />
        public override DbParameter CreateResultCursor(string name)
        {
            // A ref cursor output parameter lets a procedure return a result set through the
            // parameter.
            return new OracleParameter(name, OracleDbType.RefCursor)
                   {
                       Direction = ParameterDirection.Output
                   };
        }

        /// <inheritdoc />
        public override DbBulkCopy CreateBulkCopy()
        {
            return new OracleBulkCopy();
        }

        /// <inheritdoc />
        public override DbInstanceInfo CreateInstanceInfo()
        {
            return new OracleInstanceInfo();
        }

        /// <inheritdoc />
        public override DbParameterFactory CreateParameterFactory(string connectionString)
        {
            return new OracleParameterFactory(connectionString);
        }

        /// <inheritdoc />
        public override DbProfiler CreateProfiler(string schemaName)
        {
            return new OracleProfiler(schemaName);
        }
    }
}
