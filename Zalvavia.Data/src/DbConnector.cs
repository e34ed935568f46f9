/*
 * Wraps an ADO.NET provider, chosen by the provider name in a ConnectionStringSettings, to run SQL
 * as non-queries, scalars, data readers or DataTables in sync and async forms, and to manage one
 * transaction at a time. Each execution opens a connection, builds the command through
 * CreateCommand, calls LogSql.Start, runs the provider call and then LogSql.Stop; on failure it
 * calls LogSql.Error and rethrows. Without a transaction, each call opens its own connection and
 * disposes it when done. Readers are the exception: they take the connection with them through
 * CommandBehavior.CloseConnection. While a transaction is pending, all calls share its connection
 * and leave it open until CommitTransaction, RollbackTransaction or Dispose ends it. A transaction
 * passed to the constructor is used but is never committed, rolled back or disposed here.
 */
using System;
using System.Configuration;
using System.Data;
using System.Data.Common;
using System.Threading.Tasks;
using Zalvavia.Data.Logging;

namespace Zalvavia.Data
{
    /// <summary>
    /// An instance tracks at most one transaction; BeginTransaction throws while one is pending.
    /// </summary>
    public class DbConnector: IDisposable
    {
        /// <summary>
        /// Default for ResultCursorName, the name of the cursor parameter that CreateResultCursor
        /// builds for stored-procedure calls that return rows.
        /// </summary>
        private const string DEFAULT_RESULTCURSOR_NAME = "p_ResultSet";
        /// <summary>
        /// Copied into every command's CommandTimeout; ADO.NET treats 0 as no time limit.
        /// </summary>
        private const int DEFAULT_COMMAND_TIMEOUT = 0;
        /// <summary>
        /// Default for TranslatesSql, so statements pass through the provider's Sql.Translate
        /// unless this is turned off.
        /// </summary>
        private const bool DEFAULT_TRANSLATE_SQL = true;

        private DbTransaction _Transaction = null;
        /// <summary>
        /// Shared by the log entries of every statement run inside a transaction started by
        /// BeginTransaction; it stays null for an external transaction.
        /// </summary>
        private Guid? _TransactionId = null;        

        public string ResultCursorName { get; set; }

        public string ConnectionString { get; private set; }

        public DbExtProviderFactory ProviderFactory { get; private set; }

        public DbProvider Provider { get { return ProviderFactory.Provider; } }

        public DbParameterFactory ParameterFactory { get; private set; }

        public int CommandTimeout { get; set; }

        /// <summary>
        /// Reads through the Transaction getter, so checking it can drop a transaction that is no
        /// longer valid.
        /// </summary>
        public bool HasPendingTransaction { get { return Transaction != null; } }
        
        /// <summary>
        /// True when the transaction came from the constructor; CommitTransaction and
        /// RollbackTransaction then throw, and Dispose leaves the transaction alone.
        /// </summary>
        public bool ExternalTransaction { get; private set; }

        public bool TranslatesSql { get; set; }

        public DbTransaction Transaction
        {
            get
            {
                // DbTransaction.Connection is null once the transaction is no longer valid, for
                // example after its holder committed it. The stale reference and the external flag
                // are cleared so that later calls open fresh connections again.
                if (_Transaction != null && _Transaction.Connection == null)
                {
                    _Transaction = null;
                    ExternalTransaction = false;
                }

                return _Transaction;
            }
            private set { _Transaction = value; }
        }
     
        public DbConnector(ConnectionStringSettings connectionSettings, DbTransaction externalTransaction = null)
        {
            if (connectionSettings == null)
                throw new ArgumentNullException(nameof(connectionSettings));

            if (connectionSettings.ProviderName == null)
                throw new ArgumentNullException("connectionSettings.ProviderName");

            if (connectionSettings.ConnectionString == null)
                throw new ArgumentNullException("connectionSettings.ConnectionString");

            // The provider factory supplies connections, commands, adapters, cursor parameters and
            // SQL translation for every later call.
            ProviderFactory = DbExtProviderFactories.GetFactory(connectionSettings.ProviderName);
            ParameterFactory = DbParameterFactories.GetFactory(connectionSettings);

            try
            {
                // Parsing through the provider's builder makes a malformed connection string fail
                // here, wrapped as ArgumentException, instead of on first use. The stored value is
                // the builder's rebuilt string, not the raw input.
                DbConnectionStringBuilder connectionStringBuilder =  ProviderFactory.CreateConnectionStringBuilder();
                connectionStringBuilder.ConnectionString = connectionSettings.ConnectionString;

                ConnectionString = connectionStringBuilder.ConnectionString;
            }
            catch (Exception ex)
            {
                throw new ArgumentException("Invalid connection string!", ex);
            }

            CommandTimeout = DEFAULT_COMMAND_TIMEOUT;
            ResultCursorName = DEFAULT_RESULTCURSOR_NAME;

            TranslatesSql = DEFAULT_TRANSLATE_SQL;

            // An external transaction also supplies the connection for every call, because
            // OpenConnection returns Transaction.Connection.
            if (externalTransaction != null)
            {
                Transaction = externalTransaction;
                ExternalTransaction = true;
            }
        }

        public DbParameter CreateParameter(string name, object value)
        {
            return CreateParameter(name, value, ParameterDirection.Input);
        }

        public DbParameter CreateParameter(string name, object value, ParameterDirection direction)
        {
            // The factory built from the connection settings creates the provider-specific
            // parameter; only its direction is set here.
            DbParameter parameter = ParameterFactory.CreateParameter(name, value);
            parameter.Direction = direction;

            return parameter;
        }

        public int ExecuteCommand(string sqlStatement)
        {
            // The null binds to the params array, so CreateCommand receives a null array, not an
            // array holding one null.
            return ExecuteCommand(sqlStatement, null);
        }

        public Task<int> ExecuteCommandAsync(string sqlStatement)
        {
            return ExecuteCommandAsync(sqlStatement, null);
        }

        public int ExecuteCommand(string sqlStatement, params DbParameter[] parameters)
        {
            int numberRecordsAffected = 0;
            DbConnection connection = null;

            // One id per call ties together the Start, Stop and Error log entries of this
            // execution.
            Guid logId = Guid.NewGuid();

            try
            {
                connection = OpenConnection();

                DbCommand command = CreateCommand(connection, sqlStatement, parameters);

                LogSql.Start(
                    logId,
                    LogOrigin.DbConnector,
                    SqlExecutionType.NonQuery,
                    _TransactionId,
                    command);

                numberRecordsAffected = command.ExecuteNonQuery();

                LogSql.Stop(
                    logId,
                    command,
                    SqlExecutionResult.RecordsAffected,
                    numberRecordsAffected);
            }
            catch (Exception e)
            {
                LogSql.Error(
                    logId,
                    e);

                // The bare throw keeps the original stack trace after logging.
                throw;
            }
            finally
            {
                // Outside a transaction the connection belongs to this call and is disposed.
                // Inside one it is the transaction's connection and must stay open. It is still
                // null if opening failed.
                if (!HasPendingTransaction && connection != null)
                    connection.Dispose();
            }

            return numberRecordsAffected;
        }

        public async Task<int> ExecuteCommandAsync(string sqlStatement, params DbParameter[] parameters)
        {
            int numberRecordsAffected = 0;
            DbConnection connection = null;

            Guid logId = Guid.NewGuid();

            try
            {
                // Same flow as ExecuteCommand, with the open and the execution awaited.
                connection = await OpenConnectionAsync();

                DbCommand command = CreateCommand(connection, sqlStatement, parameters);

                LogSql.Start(
                    logId,
                    LogOrigin.DbConnector,
                    SqlExecutionType.NonQuery,
                    _TransactionId,
                    command);

                numberRecordsAffected = await command.ExecuteNonQueryAsync();

                LogSql.Stop(
                    logId,
                    command,
                    SqlExecutionResult.RecordsAffected,
                    numberRecordsAffected);
            }
            catch (Exception e)
            {
                LogSql.Error(
                    logId,
                    e);

                throw;
            }
            finally
            {
                if (!HasPendingTransaction && connection != null)
                    connection.Dispose();
            }

            return numberRecordsAffected;
        }

        public object GetScalarValue(string sqlStatement)
        {
            return GetScalarValue(sqlStatement, null);
        }

        public object GetScalarValue(string sqlStatement, params DbParameter[] parameters)
        {
            object scalarValue = null;
            DbConnection connection = null;

            Guid logId = Guid.NewGuid();

            try
            {
                connection = OpenConnection();

                DbCommand command = CreateCommand(connection, sqlStatement, parameters);

                // Only stored procedures get the extra cursor parameter named by ResultCursorName,
                // and only when the provider factory returns one; otherwise the command is left as
                // built.
                if (command.CommandType == CommandType.StoredProcedure)
                {
                    if (ProviderFactory.CreateResultCursor(ResultCursorName) != null)
                        command.Parameters.Add(ProviderFactory.CreateResultCursor(ResultCursorName));
                }

                LogSql.Start(
                    logId,
                    LogOrigin.DbConnector,
                    SqlExecutionType.Scalar,
                    _TransactionId,
                    command);

                scalarValue = command.ExecuteScalar();

                LogSql.Stop(
                    logId,
                    command,
                    SqlExecutionResult.ScalarValue,
                    scalarValue);
            }
            catch (Exception e)
            {
                LogSql.Error(
                    logId,
                    e);

                throw;
            }
            finally
            {
                // connection is null if OpenConnection threw, hence the null-conditional dispose.
                if (!HasPendingTransaction)
                    connection?.Dispose();
            }

            return scalarValue;
        }

        public async Task<object> GetScalarValueAsync(string sqlStatement, params DbParameter[] parameters)
        {
            object scalarValue = null;
            DbConnection connection = null;

            Guid logId = Guid.NewGuid();

            try
            {
                connection = await OpenConnectionAsync();

                DbCommand command = CreateCommand(connection, sqlStatement, parameters);

                // The cursor is created once and reused, so the same parameter object that was
                // checked for null is the one added.
                if (command.CommandType == CommandType.StoredProcedure)
                {
                    DbParameter cursor = ProviderFactory.CreateResultCursor(ResultCursorName);

                    if (cursor != null)
                    {
                        command.Parameters.Add(cursor);
                    }
                }

                LogSql.Start(
                    logId,
                    LogOrigin.DbConnector,
                    SqlExecutionType.Scalar,
                    _TransactionId,
                    command);

                scalarValue = await command.ExecuteScalarAsync();

                LogSql.Stop(
                    logId,
                    command,
                    SqlExecutionResult.ScalarValue,
                    scalarValue);
            }
            catch (Exception e)
            {
                LogSql.Error(
                    logId,
                    e);

                throw;
            }
            finally
            {
                if (!HasPendingTransaction)
                    connection?.Dispose();
            }

            return scalarValue;
        }

        public DbDataReader GetDataReader(string sqlStatement)
        {
            return GetDataReader(sqlStatement, null);
        }

        public DbDataReader GetDataReader(string sqlStatement, out Guid logId)
        {
            return GetDataReader(sqlStatement, out logId, null);
        }

        public DbDataReader GetDataReader(string sqlStatement, params DbParameter[] parameters)
        {
            // Without an out id the caller cannot report fetched rows later, so finishExternal is
            // false.
            return GetDataReader(sqlStatement, Guid.NewGuid(), false, parameters);
        }

        public DbDataReader GetDataReader(string sqlStatement, out Guid logId, params DbParameter[] parameters)
        {
            // The id goes back to the caller so that, after reading, the caller can report the row
            // count through LogDataReaderFetched under the same id.
            logId = Guid.NewGuid();
            return GetDataReader(sqlStatement, logId, true, parameters);
        }

        /// <summary>
        /// Shared core of all sync reader overloads. The returned reader owns the connection unless
        /// a transaction is pending.
        /// </summary>
        private DbDataReader GetDataReader(string sqlStatement, Guid logId, bool finishExternal, params DbParameter[] parameters)
        {
            DbConnection connection = null;

            try
            { 
                connection = OpenConnection();

                DbCommand command = CreateCommand(connection, sqlStatement, parameters);

                if (command.CommandType == CommandType.StoredProcedure)
                {
                    if (ProviderFactory.CreateResultCursor(ResultCursorName) != null)
                        command.Parameters.Add(ProviderFactory.CreateResultCursor(ResultCursorName));
                }

                LogSql.Start(
                    logId,
                    LogOrigin.DbConnector,
                    SqlExecutionType.DataReader,
                    _TransactionId,
                    command);

                DbDataReader reader;

                // Inside a transaction the reader must not close the shared connection. Otherwise
                // CloseConnection ties the new connection to the reader, and the caller must
                // dispose the reader to release it.
                if (HasPendingTransaction)
                    reader = command.ExecuteReader();
                else
                    reader = command.ExecuteReader(CommandBehavior.CloseConnection);

                // Logs that the cursor was opened. The last argument is the negation of
                // finishExternal, so it is false exactly when the caller holds the id for a later
                // LogDataReaderFetched.
                LogSql.Stop(
                    logId,
                    command,
                    SqlExecutionResult.CursorOpened,
                    null,
                    !finishExternal);

                return reader;
            }
            catch (Exception e)
            {
                LogSql.Error(
                    logId,
                    e);
                
                // There is no finally here because on success the connection must outlive this
                // method along with the reader. It is disposed only on failure, and only when no
                // transaction owns it.
                if (!HasPendingTransaction)
                    connection?.Dispose();
            
                throw;
            }
        }

        public Task<DbDataReader> GetDataReaderAsync(string sqlStatement)
        {
            return GetDataReaderAsync(sqlStatement, null);
        }

        public Task<DbDataReader> GetDataReaderAsync(string sqlStatement, out Guid logId)
        {
            // With no parameters, null binds to the params array of the out overload.
            return GetDataReaderAsync(sqlStatement, out logId, null);
        }

        public Task<DbDataReader> GetDataReaderAsync(string sqlStatement, params DbParameter[] parameters)
        {
            return GetDataReaderAsync(sqlStatement, Guid.NewGuid(), false, parameters);
        }

        /// <summary>
        /// Not async, so the out id can be set before delegating; async methods cannot have out
        /// parameters.
        /// </summary>
        public Task<DbDataReader> GetDataReaderAsync(string sqlStatement, out Guid logId, params DbParameter[] parameters)
        {
            logId = Guid.NewGuid();
            return GetDataReaderAsync(sqlStatement, logId, true, parameters);
        }

        /// <summary>
        /// Async counterpart of the private GetDataReader, with the same ownership rules for the
        /// connection.
        /// </summary>
        private async Task<DbDataReader> GetDataReaderAsync(string sqlStatement, Guid logId, bool finishExternal, params DbParameter[] parameters)
        {
            DbConnection connection = null;
            
            try
            {
                connection = await OpenConnectionAsync();

                DbCommand command = CreateCommand(connection, sqlStatement, parameters);

                if (command.CommandType == CommandType.StoredProcedure)
                {
                    DbParameter cursor = ProviderFactory.CreateResultCursor(ResultCursorName);

                    if (cursor != null)
                    {
                        command.Parameters.Add(cursor);
                    }
                }

                LogSql.Start(
                    logId,
                    LogOrigin.DbConnector,
                    SqlExecutionType.DataReader,
                    _TransactionId,
                    command);

                DbDataReader reader;

                if (HasPendingTransaction)
                    reader = await command.ExecuteReaderAsync();
                else
                    reader = await command.ExecuteReaderAsync(CommandBehavior.CloseConnection);

                LogSql.Stop(
                    logId,
                    command,
                    SqlExecutionResult.CursorOpened,
                    null,
                    !finishExternal);

                return reader;
            }
            catch (Exception e)
            {
                LogSql.Error(
                    logId,
                    e);

                if (!HasPendingTransaction)
                    connection?.Dispose();

                throw;
            }
        }

        /// <summary>
        /// Static because it only writes a log entry. It records a second Stop for an id handed out
        /// by an out-logId reader overload, with CursorFetched and the caller's count. The command
        /// is null because none is available by then.
        /// </summary>
        public static void LogDataReaderFetched(Guid logId, long recordsFetched)
        {
            LogSql.Stop(
                logId,
                null,
                SqlExecutionResult.CursorFetched,
                recordsFetched);
        }

        public DataTable GetDataTable(string sqlStatement)
        {
            return GetDataTable(sqlStatement, null);
        }

        public DataTable GetDataTable(string sqlStatement, params DbParameter[] parameters)
        {
            // Fill loads into a DataSet; only Tables[0] is logged and returned, so any further
            // result sets are dropped.
            DataSet dataSet = new DataSet();
            DbConnection connection = null;

            Guid logId = Guid.NewGuid();

            try
            { 
                connection = OpenConnection();

                // The adapter runs the command as its SelectCommand, so the command gets the same
                // timeout, transaction and cursor parameter as the reader path.
                DbDataAdapter adapter = ProviderFactory.CreateDataAdapter();
                DbCommand command = CreateCommand(connection, sqlStatement, parameters);

                if (command.CommandType == CommandType.StoredProcedure)
                {
                    DbParameter cursor = ProviderFactory.CreateResultCursor(ResultCursorName);

                    if (cursor != null)
                        command.Parameters.Add(cursor);
                }

                adapter.SelectCommand = command;

                LogSql.Start(
                    logId,
                    LogOrigin.DbConnector,
                    SqlExecutionType.DataReader,
                    _TransactionId,
                    command);

                // Fill opens a reader on the command and copies all rows, so the data is complete
                // before the connection is disposed in finally.
                adapter.Fill(dataSet);

                // Logged as fetched rather than opened, because the whole result is read by now;
                // the count is the row count of the first table.
                LogSql.Stop(
                    logId,
                    command,
                    SqlExecutionResult.CursorFetched,
                    dataSet.Tables[0].Rows.Count);
            }
            catch (Exception e)
            {
                LogSql.Error(
                    logId,
                    e);

                throw;
            }
            finally
            {
                if (!HasPendingTransaction)
                    connection?.Dispose();
            }

            return dataSet.Tables[0];
        }

        public Task<DataTable> GetDataTableAsync(string sqlStatement)
        {
            return GetDataTableAsync(sqlStatement, null);
        }

        public async Task<DataTable> GetDataTableAsync(string sqlStatement, params DbParameter[] parameters)
        {
            DataSet dataSet = new DataSet();
            DbConnection connection = null;

            Guid logId = Guid.NewGuid();

            try
            { 
                connection = await OpenConnectionAsync();

                var adapter = ProviderFactory.CreateDataAdapter();
                DbCommand command = CreateCommand(connection, sqlStatement, parameters);

                if (command.CommandType == CommandType.StoredProcedure)
                {
                    DbParameter cursor = ProviderFactory.CreateResultCursor(ResultCursorName);

                    if (cursor != null)
                        command.Parameters.Add(cursor);
                }

                adapter.SelectCommand = command;

                LogSql.Start(
                    logId,
                    LogOrigin.DbConnector,
                    SqlExecutionType.DataReader,
                    _TransactionId,
                    command);

                // DbDataAdapter has no async Fill, so the synchronous fill runs on a thread-pool
                // thread and the caller's thread is not blocked.
                await Task.Run(() => adapter.Fill(dataSet));

                LogSql.Stop(
                    logId,
                    command,
                    SqlExecutionResult.CursorFetched,
                    dataSet.Tables[0].Rows.Count);
            }
            catch (Exception e)
            {
                LogSql.Error(
                    logId,
                    e);

                throw;
            }
            finally
            {
                if (!HasPendingTransaction)
                    connection?.Dispose();
            }

            return dataSet.Tables[0];
        }

        public void BeginTransaction()
        {
            if (HasPendingTransaction)
                throw new InvalidOperationException("There is already a pending transaction");

            // No transaction is pending here, so OpenConnection opens a new connection. It stays
            // open, reachable only through Transaction.Connection, until commit, rollback or
            // Dispose.
            Transaction = OpenConnection().BeginTransaction();
            // A fresh id groups the log entries of the statements that follow until the
            // transaction ends.
            _TransactionId = Guid.NewGuid();
        }

        public void BeginTransaction(IsolationLevel isolationLevel)
        {
            if (HasPendingTransaction)
                throw new InvalidOperationException("There is already a pending transaction");

            // Same as BeginTransaction, with the given isolation level passed to the provider.
            Transaction = OpenConnection().BeginTransaction(isolationLevel);
            _TransactionId = Guid.NewGuid();
        }

        public void CommitTransaction()
        {
            if (!HasPendingTransaction)
                throw new InvalidOperationException("There is no pending transaction");

            if (ExternalTransaction)
                throw new InvalidOperationException("Cannot commit external transaction");

            // The connection is captured first because Transaction.Connection becomes null once
            // the transaction completes.
            DbConnection connection = Transaction.Connection;

            Transaction.Commit();
            // The connection was opened by BeginTransaction, so this class disposes it once the
            // transaction is done.
            connection.Dispose();

            // Clearing both lets BeginTransaction start a new transaction and makes later calls
            // open their own connections again.
            Transaction = null;
            _TransactionId = null;
        }

        public void RollbackTransaction()
        {
            if (!HasPendingTransaction)
                throw new InvalidOperationException("There is no pending transaction");

            if (ExternalTransaction)
                throw new InvalidOperationException("Cannot commit external transaction");

            DbConnection connection = Transaction.Connection;

            // Mirrors CommitTransaction, so the connection is captured before it becomes
            // unreachable and is then disposed.
            Transaction.Rollback();
            connection.Dispose();

            Transaction = null;
            _TransactionId = null;
        }

        private DbConnection OpenConnection()
        {
            DbConnection connection = null;

            // Inside a transaction every command must use the transaction's connection, which is
            // already open.
            if (Transaction != null)
                return Transaction.Connection;

            // Outside a transaction a new connection is opened on each call; the caller decides
            // when to dispose it.
            connection = ProviderFactory.CreateConnection();
            connection.ConnectionString = ConnectionString;

            connection.Open();

            return connection;
        }

        private async Task<DbConnection> OpenConnectionAsync()
        {
            // Same rule as OpenConnection: reuse the transaction's open connection, otherwise open
            // a new one.
            if (Transaction != null)
                return Transaction.Connection;
            
            DbConnection connection = ProviderFactory.CreateConnection();
            connection.ConnectionString = ConnectionString;

            await connection.OpenAsync();

            return connection;
        }

        private DbCommand CreateCommand(DbConnection connection, string sqlStatement, DbParameter[] parameters)
        {
            // TranslatesSql chooses between the provider's translated statement and the raw one;
            // the provider factory also receives the parameter array, which may be null.
            DbCommand command = ProviderFactory.CreateCommand(connection, TranslatesSql ? ProviderFactory.Sql.Translate(sqlStatement) : sqlStatement, parameters);

            command.CommandTimeout = CommandTimeout;
            // Commands on the transaction's connection need Transaction set to take part in it;
            // the value is null when none is pending.
            command.Transaction = Transaction;

            return command;
        }

        public void Dispose()
        {
            Dispose(true);
            // The finalizer has nothing left to do after an explicit Dispose, so finalization is
            // suppressed.
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Only a transaction this instance began is rolled back and its connection disposed.
            // Exceptions are swallowed so that disposal itself never throws, for example when the
            // connection is already broken.
            if (HasPendingTransaction && !ExternalTransaction)
            {
                DbConnection connection = Transaction.Connection;
                try
                {
                    Transaction.Rollback();
                    connection.Dispose();
                }
                catch
                {
                }
            }
        }

        ~DbConnector()
        {
            // Runs the same rollback if Dispose was never called.
            Dispose(false);
        }
    }
}
