using System;
using System.Data;
using System.Data.Common;
using System.Linq;
using Zalvavia.Data.Profiling;

namespace Zalvavia.Data
{
    /// <summary>
    /// Represents a single extended provider included in a <see cref="DbExtProviderFactories"/> instance.
    /// </summary>
    public abstract class DbExtProviderFactory : DbProviderFactory
    {
        /// <summary>
        /// Gets the dialect/formatter for the provider instance.
        /// </summary>
        public abstract DbSqlDialect Sql { get; }

        /// <summary>
        /// Gets the assigned database provider.
        /// </summary>
        public abstract DbProvider Provider { get; }

        /// <summary>
        /// Creates a new parameter factory for the current provider instance.
        /// </summary>
        /// <param name="connectionString">Connection used to init the factory.</param>
        /// <returns><see cref="DbParameterFactory"/> instance.</returns>
        public abstract DbParameterFactory CreateParameterFactory(string connectionString);

        /// <summary>
        /// Creates a new instance of <see cref="DbBulkCopy"/> for the provider.
        /// </summary>
        /// <returns>Instance of <see cref="DbBulkCopy"/>.</returns>
        public abstract DbBulkCopy CreateBulkCopy();

        /// <summary>
        /// Creates a new instance of <see cref="DbInstanceInfo"/> for the provider.
        /// </summary>
        /// <returns>Instance of <see cref="DbInstanceInfo"/>.</returns>
        public abstract DbInstanceInfo CreateInstanceInfo();

        /// <summary>
        /// Creates a new instance of <see cref="DbProfiler"/> for the provider.
        /// </summary>
        /// <param name="schemaName">Name of schema queries are against.</param>
        /// <returns>Instance of <see cref="DbProfiler"/>.</returns>
        public abstract DbProfiler CreateProfiler(string schemaName);

        /// <summary>
        /// Constructs a new extended provider.
        /// </summary>
        /// <param name="providerFactory">Backing .NET provider.</param>
        protected DbExtProviderFactory(DbProviderFactory providerFactory)
        {
            // Every standard factory method forwards to this backing provider.
            ProviderFactory = providerFactory;
        }

        /// <summary>
        /// Gets the backing .NET provider.
        /// </summary>
        protected DbProviderFactory ProviderFactory { get; }

        /// <summary>
        /// Gets whether or not the data source enumerator is supported.
        /// </summary>
        public override bool CanCreateDataSourceEnumerator => ProviderFactory.CanCreateDataSourceEnumerator;

        /// <summary>
        /// Gets the assigned provider name.
        /// </summary>
        public string ProviderName => ProviderFactory.GetType().Namespace;

        /// <summary>
        /// Gets the short provider alias.
        /// </summary>
        public string ProviderAlias => GetType().Namespace.Split('.').Last();

        /// <summary>
        /// Creates a new provider-specific command instance.
        /// </summary>
        /// <returns><see cref="DbCommand"/> instance.</returns>
        public override DbCommand CreateCommand()
        {
            return ProviderFactory.CreateCommand();
        }

        /// <summary>
        /// Creates a new provider-specific command instance with the specified configuration.
        /// </summary>
        /// <param name="connection">Database connection to use for query.</param>
        /// <param name="sqlStatement">Query statement to execute.</param>
        /// <param name="parameters">Parameters for query.</param>
        /// <returns><see cref="DbCommand"/> instance.</returns>
        public virtual DbCommand CreateCommand(DbConnection connection, string sqlStatement, DbParameter[] parameters = null)
        {
            DbCommand dbCommand = CreateCommand();

            dbCommand.Connection = connection;
            dbCommand.CommandText = sqlStatement;

            // Text with no space is run as a stored procedure name; a one-word statement would be
            // run as a procedure.
            if (sqlStatement.Contains(' '))
            {
                // if it has a space, it's definitely some type of statement
                dbCommand.CommandType = CommandType.Text;
            }
            else
            {
                dbCommand.CommandType = CommandType.StoredProcedure;
            }

            if (parameters != null)
            {
                foreach (DbParameter parameter in parameters)
                {
                    dbCommand.Parameters.Add(parameter);
                }
            }

            return dbCommand;
        }

        /// <summary>
        /// Creates a new provider-specific <see cref="DbCommandBuilder"/> instance.
        /// </summary>
        /// <returns><see cref="DbCommandBuilder"/> instance.</returns>
        public override DbCommandBuilder CreateCommandBuilder()
        {
            return ProviderFactory.CreateCommandBuilder();
        }

        /// <summary>
        /// Creates a new provider-specific <see cref="DbConnection"/> instance.
        /// </summary>
        /// <returns><see cref="DbConnection"/> instance.</returns>
        public override DbConnection CreateConnection()
        {
            return ProviderFactory.CreateConnection();
        }

        /// <summary>
        /// Creates a new provider-specific <see cref="DbConnection"/> instance.
        /// </summary>
        /// <param name="connectionString">Connection string for the <see cref="DbConnection"/>.</param>
        /// <returns><see cref="DbConnection"/> instance.</returns>
        public DbConnection CreateConnection(string connectionString)
        {
            DbConnection connection = CreateConnection();
            
            connection.ConnectionString = connectionString;

            return connection;
        }

        /// <summary>
        /// Creates a new provider-specific <see cref="DbConnectionStringBuilder"/> instance.
        /// </summary>
        /// <returns><see cref="DbConnectionStringBuilder"/> instance.</returns>
        public override DbConnectionStringBuilder CreateConnectionStringBuilder()
        {
            return ProviderFactory.CreateConnectionStringBuilder();
        }

        /// <summary>
        /// Creates a new provider-specific <see cref="DbDataAdapter"/> instance.
        /// </summary>
        /// <returns><see cref="DbDataAdapter"/> instance.</returns>
        public override DbDataAdapter CreateDataAdapter()
        {
            return ProviderFactory.CreateDataAdapter();
        }

        /// <summary>
        /// Creates a new provider-specific <see cref="DbDataSourceEnumerator"/> instance.
        /// </summary>
        /// <returns><see cref="DbDataSourceEnumerator"/> instance.</returns>
        public override DbDataSourceEnumerator CreateDataSourceEnumerator()
        {
            return ProviderFactory.CreateDataSourceEnumerator();
        }

        /// <summary>
        /// Creates a new provider-specific <see cref="DbParameter"/> instance.
        /// </summary>
        /// <returns><see cref="DbParameter"/> instance.</returns>
        public override DbParameter CreateParameter()
        {
            return ProviderFactory.CreateParameter();
        }

        /// <summary>
        /// Create a new <see cref="DbParameter"/> that represents the cursor for a returned resultset.
        /// </summary>
        /// <param name="name">Name of the output cursor parameter.</param>
        /// <returns>Instance of <see cref="DbParameter"/> to register with returned data adapter.</returns>
        /// <remarks>Only required for Oracle; all other providers have no special requirements (see SqlClient).</remarks>
        public virtual DbParameter CreateResultCursor(string name)
        {
            return null;
        }
    }
}
