/*
 * Plugs database actions into the workflow engine and keeps, for each of six database kinds, at
 * most one shared connection in a static field that later calls can reuse. Initialize builds a
 * dependency container holding the engine, lock provider and logger factory, passes this assembly
 * to AddWorkflowActions, and returns the IWorkflowExtensionAction services the container resolves;
 * Dispose frees that container. Each kind's connect method builds a connection, for every kind but
 * SQLite after filling a {password} placeholder through GetDecryptedConnectionString, opens it
 * unless it is a ZALVAVIA.Data connector, and logs and returns null on failure. A TryUseExisting
 * method chooses between the shared connection and a new one before use, and TryKeepConnection
 * afterwards either stores the connection as the shared one or closes it. The static slots are
 * common to every instance and are read and written without locking.
 */
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;
using Zalvavia.Data;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Utilities;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Oracle.ManagedDataAccess.Client;
using Npgsql;
using System;
using System.Configuration;
using System.Data;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Data.SqlServerCe;
using System.Reflection;

namespace Zalvavia.Workflow.Extension.Database;

/// <summary>
/// Extension for workflow to connect, execute queries and retrieve data
/// from the following databases:
/// ▪ MS SQL Server
/// ▪ MS SQL Server Compact Edition (SSCE)
/// ▪ SQLite
/// ▪ Oracle
/// ▪ PostgreSQL
/// ▪ ZALVAVIA.Data
/// </summary>
public sealed class WorkflowExtensionDatabase : IWorkflowExtension
{
    /// <summary>
    /// One slot per database kind, assigned only by its Set method; being static, a kept connection
    /// outlives both the instance and the service provider.
    /// </summary>
    private static DbConnector _zalvaviaDataConnection;
    private static OracleConnection _oracleConnection;
    private static NpgsqlConnection _postgreSqlConnection;
    private static SQLiteConnection _sqliteConnection;
    private static SqlConnection _sqlServerConnection;
    private static SqlCeConnection _sqlCeConnection;
    /// <summary>
    /// Set by Initialize and null before that, hence the null-conditional call in Dispose.
    /// </summary>
    private ServiceProvider _serviceProvider;

    /// <summary>
    /// Default separator between a DbType name and the value of a $-prefixed SQLite parameter,
    /// replaced when a param_type_delimiter parameter is present.
    /// </summary>
    private const string TypeDelimiter = "|";

    /// <summary>
    /// Registering the engine, lock provider and logger factory as singletons lets actions built by
    /// the container take them as constructor arguments.
    /// </summary>
    public IEnumerable<IWorkflowExtensionAction> Initialize(IWorkflowEngine engine, ILockProvider lockProvider, ILoggerFactory loggerFactory)
    {
        ServiceCollection serviceCollection = new ServiceCollection();
        serviceCollection.AddSingleton(engine);
        serviceCollection.AddSingleton(lockProvider);
        serviceCollection.AddSingleton(loggerFactory);
        // AddLogging adds its own ILoggerFactory only when none is registered, so after the line
        // above, ILogger<T> instances come from the engine's factory.
        serviceCollection.AddLogging();
        serviceCollection.AddWorkflowActions(typeof(WorkflowExtensionDatabase).Assembly);

        _serviceProvider = serviceCollection.BuildServiceProvider();

        return _serviceProvider.GetServices<IWorkflowExtensionAction>();
    }

    public void Cleanup()
    {

    }

    public int GetMaxThreads()
    {
        return -1;
    }

    public void InitializeThread(object param)
    {

    }

    public void FinalizeThread(object param)
    {

    }

    /// <summary>
    /// Only the container is disposed; shared connections in the static slots stay open until a
    /// TryKeepConnection call releases them.
    /// </summary>
    public void Dispose()
    {
        _serviceProvider?.Dispose();
    }

    /// <summary>
    /// Adds each parameter whose name starts with '$' to the command, reading its value as type
    /// name, delimiter, value: $id = "Int32|42" becomes $id with DbType Int32 and value "42", while
    /// $name = "abc" has no delimiter and becomes a String "abc". The value always stays a string;
    /// only DbType changes.
    /// </summary>
    internal static void InsertSqliteQueryParameters(IParameters parameters, SQLiteCommand sqLiteCommand)
    {
        string typeDelimiter = TypeDelimiter;
        if (parameters.Names.Contains(ParameterNames.ParamTypeDelimiter))
        {
            // The delimiter parameter itself has no '$' prefix, so the loop below never adds it to
            // the command.
            typeDelimiter = parameters.GetParameterResolved(ParameterNames.ParamTypeDelimiter, false);
        }

        foreach (var parameterName in parameters.Names)
        {
            if (parameterName.StartsWith('$'))
            {
                var type = DbType.String;
                // Splitting into at most two parts cuts at the first delimiter only, so
                // "String|a|b" gives type String and value "a|b".
                var values = parameters.GetParameterResolved(parameterName, false, string.Empty).Split(typeDelimiter, 2);
                string parameterValue;

                if (values.Length > 1)
                {
                    // Parsing ignores case, so "int32" also selects DbType.Int32; an unknown name
                    // such as "Foo|x" keeps String and still uses "x" as the value.
                    type = Enum.TryParse<DbType>(values[0], true, out DbType tempType) ? tempType : type;
                    parameterValue = values[1];
                }
                else
                {
                    parameterValue = values[0];
                }
                // AddWithValue infers a type from the string, so DbType is set afterwards to
                // override it with the parsed type.
                sqLiteCommand.Parameters.AddWithValue(parameterName, parameterValue).DbType = type;
            }
        }
    }

    // Connector methods for DbConnector, Oracle, Sqlite, SqlServer, SqlCe and PostgreSql
    #region DbConnector methods
    internal static void SetZalvaviaDataConnector(DbConnector connector)
    {
        _zalvaviaDataConnection = connector;
    }

    internal static DbConnector GetZalvaviaDataConnector()
    {
        return _zalvaviaDataConnection;
    }

    /// <summary>
    /// Creates an ZALVAVIA.Data connector. Returns null and logs instead of throwing, so callers must
    /// check for null.
    /// </summary>
    internal static DbConnector Connect(IWorkflowEngine engine, ILogger logger, string connectionString, string password, string provider)
    {
        // Nothing is opened here, unlike in the other connect methods; the connector is only
        // constructed from the settings.
        try
        {
            string connectionStringDecrypted = GetDecryptedConnectionString(engine, connectionString, password);

            // ConnectionStringSettings takes name, connection string and provider name, so the
            // provider string serves as both name and provider.
            var zalvaviaDatabaseConnectionString = new ConnectionStringSettings(provider, connectionStringDecrypted, provider);
            return new Zalvavia.Data.DbConnector(zalvaviaDatabaseConnectionString, null);
        }
        catch (Exception ex)
        {
            // Logs the connection string as passed in, with any {password} placeholder still in
            // place rather than the decrypted value.
            logger.LogError(ex, "Error connecting database: {0}", connectionString);
        }

        return null;
    }

    /// <summary>
    /// Closes the shared connection that is about to be replaced or cleared, unless it is the one
    /// being kept or released.
    /// </summary>
    private static void ReleaseSharedConnection(IDisposable shared, IDisposable connection)
    {
        // ReferenceEquals spares only the very same object, so keeping the connection that is
        // already shared leaves it open.
        if (shared != null && !ReferenceEquals(shared, connection))
        {
            shared.Dispose();
        }
    }

    /// <summary>
    /// Keeping stores the connection as the shared one; otherwise it is disposed and the shared
    /// slot cleared. Either way an older shared connection is closed. The same rule applies to
    /// every database kind below.
    /// </summary>
    internal static void TryKeepConnection(bool keepConnection, DbConnector connection)
    {
        // Runs before the branch; if connection is already the shared one, it is spared here and,
        // when not kept, disposed in the else branch instead. A null connection is stored when
        // keeping but throws when not keeping.
        ReleaseSharedConnection(GetZalvaviaDataConnector(), connection);
        if (keepConnection)
        {
            SetZalvaviaDataConnector(connection);
        }
        else
        {
            connection.Dispose();
            SetZalvaviaDataConnector(null);
        }
    }

    internal static DbConnector TryUseExistingConnection(bool useExistingConnection, bool useNewConnectionWhenNecessary, string connectionString, string password, string provider, IWorkflowEngine engine, ILogger logger)
    {
        DbConnector connection = null;

        if (useExistingConnection)
        {
            connection = GetZalvaviaDataConnector();
        }        

        // && binds tighter than ||: useExistingConnection false always connects anew; true returns
        // the shared connection if set, otherwise a new one when useNewConnectionWhenNecessary is
        // true, or null when it is false.
        if (connection == null && useNewConnectionWhenNecessary || !useExistingConnection)
        {
            connection = Connect(engine, logger, connectionString, password, provider);
        }

        return connection;
    }
    #endregion

    #region Oracle methods
    internal static void SetOracleConnection(OracleConnection connection)
    {
        _oracleConnection = connection;
    }

    internal static OracleConnection GetOracleConnection()
    {
        return _oracleConnection;
    }

    /// <summary>
    /// Setting the string and opening inside the try means a malformed string, an exception from
    /// Decrypt and an unreachable server all end in the catch and a null result.
    /// </summary>
    internal static OracleConnection Oracle_Connect(IWorkflowEngine engine, ILogger logger, string connectionString, string password)
    {
        try
        {
            OracleConnection connection = new OracleConnection();

            string connectionStringDecrypted = WorkflowExtensionDatabase.GetDecryptedConnectionString(engine, connectionString, password);

            connection.ConnectionString = connectionStringDecrypted;
            connection.Open();

            if (!string.IsNullOrEmpty(connection.ServerVersion)) { }
            return connection;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error connecting database: {0}", connectionString);
        }

        return null;
    }

    internal static void TryKeepConnection(bool keepConnection, OracleConnection connection)
    {
        ReleaseSharedConnection(GetOracleConnection(), connection);
        if (keepConnection)
        {
            SetOracleConnection(connection);
        }
        else
        {
            connection.Close();
            connection.Dispose();
            SetOracleConnection(null);
        }
    }

    /// <summary>
    /// Same choice as TryUseExistingConnection, including a null result when nothing is shared and
    /// no new connection is allowed.
    /// </summary>
    internal static OracleConnection TryUseExistingOracleConnection(bool useExistingConnection, bool useNewConnectionWhenNecessary, string connectionString, string password, IWorkflowEngine engine, ILogger logger)
    {
        OracleConnection conn = null;

        if (useExistingConnection)
        {
            conn = GetOracleConnection();
        }

        if (conn == null && useNewConnectionWhenNecessary || !useExistingConnection)
        {
            conn = Oracle_Connect(engine, logger, connectionString, password);
        }

        return conn;
    }
    #endregion

    #region Postgres Methods
    internal static void SetPostgreSqlConnection(NpgsqlConnection connection)
    {
        _postgreSqlConnection = connection;
    }

    internal static NpgsqlConnection GetPostgreSqlConnection()
    {
        return _postgreSqlConnection;
    }

    internal static NpgsqlConnection PostgreSQL_Connect(IWorkflowEngine engine, ILogger logger, string connectionString, string password)
    {
        try
        {
            NpgsqlConnection connection = new NpgsqlConnection();

            string connectionStringDecrypted = WorkflowExtensionDatabase.GetDecryptedConnectionString(engine, connectionString, password);

            connection.ConnectionString = connectionStringDecrypted;
            connection.Open();

            if (!string.IsNullOrEmpty(connection.ServerVersion)) { }
            return connection;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error connecting database: {0}", connectionString);
        }

        return null;
    }

    /// <summary>
    /// Close then Dispose; when this connection is the shared one and is not kept, this branch is
    /// what closes it, since ReleaseSharedConnection spares it.
    /// </summary>
    internal static void TryKeepConnection(bool keepConnection, NpgsqlConnection connection)
    {
        ReleaseSharedConnection(GetPostgreSqlConnection(), connection);
        if (keepConnection)
        {
            SetPostgreSqlConnection(connection);
        }
        else
        {
            connection.Close();
            connection.Dispose();
            SetPostgreSqlConnection(null);
        }
    }

    internal static NpgsqlConnection TryUseExistingPostgreSqlConnection(bool useExistingConnection, bool useNewConnectionWhenNecessary, string connectionString, string password, IWorkflowEngine engine, ILogger logger)
    {
        NpgsqlConnection conn = null;
        if (useExistingConnection)
        {
            conn = GetPostgreSqlConnection();
        }

        if (conn == null && useNewConnectionWhenNecessary || !useExistingConnection)
        {
            conn = PostgreSQL_Connect(engine, logger, connectionString, password);
        }

        return conn;
    }

    /// <summary>
    /// Adds the parameter only for the eight Npgsql types tested below; for any other type, such as
    /// Text, nothing is added. The text goes through Convert, which parses with the current
    /// culture, throws FormatException on bad text and OverflowException when out of range ("40000"
    /// as Smallint exceeds 32767), and turns a null value into 0, or DateTime.MinValue for Date and
    /// Timestamp.
    /// </summary>
    internal static void AddConvertedNpgsqlParameter(NpgsqlCommand cmd, string inputParamName, string inputParamValue, NpgsqlTypes.NpgsqlDbType inputTypeResolved)
    {
        if (inputTypeResolved == NpgsqlTypes.NpgsqlDbType.Integer)
        {
            cmd.Parameters.Add(inputParamName, inputTypeResolved).Value = Convert.ToInt32(inputParamValue);
        }
        else if (inputTypeResolved == NpgsqlTypes.NpgsqlDbType.Smallint)
        {
            cmd.Parameters.Add(inputParamName, inputTypeResolved).Value = Convert.ToInt16(inputParamValue);
        }
        else if (inputTypeResolved == NpgsqlTypes.NpgsqlDbType.Bigint)
        {
            cmd.Parameters.Add(inputParamName, inputTypeResolved).Value = Convert.ToInt64(inputParamValue);
        }
        else if (inputTypeResolved == NpgsqlTypes.NpgsqlDbType.Real)
        {
            cmd.Parameters.Add(inputParamName, inputTypeResolved).Value = Convert.ToSingle(inputParamValue);
        }
        else if (inputTypeResolved == NpgsqlTypes.NpgsqlDbType.Double)
        {
            cmd.Parameters.Add(inputParamName, inputTypeResolved).Value = Convert.ToDouble(inputParamValue);
        }
        else if (inputTypeResolved == NpgsqlTypes.NpgsqlDbType.Numeric)
        {
            cmd.Parameters.Add(inputParamName, inputTypeResolved).Value = Convert.ToDecimal(inputParamValue);
        }
        else if (inputTypeResolved == NpgsqlTypes.NpgsqlDbType.Date
                 || inputTypeResolved == NpgsqlTypes.NpgsqlDbType.Timestamp)
        {
            cmd.Parameters.Add(inputParamName, inputTypeResolved).Value = Convert.ToDateTime(inputParamValue);
        }
    }
    #endregion

    #region Sqlite methods
    internal static void SetSqliteConnection(SQLiteConnection connection)
    {
        _sqliteConnection = connection;
    }

    internal static SQLiteConnection GetSqliteConnection()
    {
        return _sqliteConnection;
    }

    /// <summary>
    /// Uses the connection string as given: unlike the other kinds there is no {password}
    /// substitution, so no engine is needed.
    /// </summary>
    internal static SQLiteConnection Sqlite_Connect(ILogger logger, string connectionString)
    {
        try
        {
            SQLiteConnection connection = new SQLiteConnection(connectionString);
            connection.Open();
            return connection;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error connecting to the database: {0}", connectionString);
        }

        return null;
    }

    internal static void TryKeepConnection(bool keepConnection, SQLiteConnection connection)
    {
        ReleaseSharedConnection(GetSqliteConnection(), connection);
        if (keepConnection)
        {
            SetSqliteConnection(connection);
        }
        else
        {
            connection.Close();
            connection.Dispose();
            SetSqliteConnection(null);
        }
    }

    /// <summary>
    /// Same choice as TryUseExistingConnection, without the password and engine that Sqlite_Connect
    /// does not take.
    /// </summary>
    internal static SQLiteConnection TryUseExistingSqliteConnection(bool useExistingConnection, bool useNewConnectionWhenNecessary, string connectionString, ILogger logger)
    {
        SQLiteConnection conn = null;

        if (useExistingConnection)
        {
            conn = GetSqliteConnection();
        }

        if (conn == null && useNewConnectionWhenNecessary || !useExistingConnection)
        {
            conn = Sqlite_Connect(logger, connectionString);
        }

        return conn;
    }
    #endregion

    #region SQL Server methods
    internal static void SetSqlServerConnection(SqlConnection connection)
    {
        _sqlServerConnection = connection;
    }

    internal static SqlConnection GetSqlServerConnection()
    {
        return _sqlServerConnection;
    }

    internal static SqlConnection SQLServer_Connect(IWorkflowEngine engine, ILogger logger, string connectionString, string password)
    {
        try
        {
            SqlConnection connection = new SqlConnection();

            string connectionStringDecrypted = GetDecryptedConnectionString(engine, connectionString, password);

            connection.ConnectionString = connectionStringDecrypted;
            connection.Open();
            if (!string.IsNullOrEmpty(connection.ServerVersion)) { }
            return connection;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error connecting database: {0}", connectionString);
        }

        return null;
    }

    internal static void TryKeepConnection(bool keepConnection, SqlConnection connection)
    {
        ReleaseSharedConnection(GetSqlServerConnection(), connection);
        if (keepConnection)
        {
            SetSqlServerConnection(connection);
        }
        else
        {
            connection.Close();
            connection.Dispose();
            SetSqlServerConnection(null);
        }
    }

    internal static SqlConnection TryUseExistingSqlServerConnection(bool useExistingConnection, bool useNewConnectionWhenNecessary, string connectionString, string password, IWorkflowEngine engine, ILogger logger)
    {
        SqlConnection conn = null;

        if (useExistingConnection)
        {
            conn = GetSqlServerConnection();
        }

        if (conn == null && useNewConnectionWhenNecessary || !useExistingConnection)
        {
            conn = SQLServer_Connect(engine, logger, connectionString, password);
        }

        return conn;
    }
    #endregion

    #region SQL Server Compact Edition Methods
    internal static void SetSqlCeConnection(SqlCeConnection connection)
    {
        _sqlCeConnection = connection;
    }

    internal static SqlCeConnection GetSqlCeConnection()
    {
        return _sqlCeConnection;
    }

    internal static SqlCeConnection SSCE_Connect(IWorkflowEngine engine, ILogger logger, string connectionString, string password)
    {
        try
        {
            SqlCeConnection connection = new SqlCeConnection();
            string connectionStringDecrypted = GetDecryptedConnectionString(engine, connectionString, password);
            connection.ConnectionString = connectionStringDecrypted;
            connection.Open();

            return connection;
        }
        catch (Exception ex)
        {
            logger.LogError(ex, "Error connecting to the database: {0}", connectionString);
        }

        return null;
    }

    /// <summary>
    /// Any earlier shared SSCE connection other than this one is disposed before the branch, so at
    /// most one stays shared.
    /// </summary>
    internal static void TryKeepConnection(bool keepConnection, SqlCeConnection connection)
    {
        ReleaseSharedConnection(GetSqlCeConnection(), connection);
        if (keepConnection)
        {
            SetSqlCeConnection(connection);
        }
        else
        {
            connection.Close();
            connection.Dispose();
            SetSqlCeConnection(null);
        }
    }

    internal static SqlCeConnection TryUseExistingSSCEConnection(bool useExistingConnection, bool useNewConnectionWhenNecessary, string connectionString, string password, IWorkflowEngine engine, ILogger logger)
    {
        SqlCeConnection conn = null;

        if (useExistingConnection)
        {
            conn = GetSqlCeConnection();
        }

        if (conn == null && useNewConnectionWhenNecessary || !useExistingConnection)
        {
            conn = SSCE_Connect(engine, logger, connectionString, password);
        }

        return conn;
    }
    #endregion

    /// <summary>
    /// Replaces every {password} with engine.Decrypt(password): "Password={password};Data Source=x"
    /// becomes "Password=" plus the decrypted text plus ";Data Source=x". Without the placeholder
    /// the string is returned unchanged and Decrypt is never called. A null connectionString throws
    /// on Contains.
    /// </summary>
    internal static string GetDecryptedConnectionString(IWorkflowEngine engine, string connectionString, string password)
    {
        if (!connectionString.Contains("{password}"))
            return connectionString;

        return connectionString.Replace("{password}", engine.Decrypt(password));
    }
}
