using System;
using System.Data;
using System.Linq;
using System.Reflection;

namespace Zalvavia.Data.Logging
{
    /// <summary>
    /// Writes start and stop lines for SQL commands, pairing them by a shared id and timing them
    /// through a LogMonitor.
    /// </summary>
    internal static class LogSql
    {
        public static readonly string ModuleName;
        private static readonly LogWriter _Writer;
        private static readonly LogMonitor _Monitor;
        private static readonly LogConfiguration _Config;

        public static LogConfiguration Config
        {
            get { return _Config; }
        }

        static LogSql()
        {
            // Entry assembly can be null, for example when hosted by unmanaged code, so the domain
            // name is the fallback.
            if (Assembly.GetEntryAssembly() != null)
            {
                ModuleName = Assembly.GetEntryAssembly().GetName().Name;
            }
            else if (!string.IsNullOrEmpty(AppDomain.CurrentDomain.FriendlyName))
            {
                ModuleName = AppDomain.CurrentDomain.FriendlyName;
                // Strips the extension so the name matches the entry assembly name form.
                if (ModuleName.EndsWith(".exe", StringComparison.OrdinalIgnoreCase))
                    ModuleName = ModuleName.Substring(0, ModuleName.Length - 4);
            }
            else
            {
                ModuleName = "?";
            }

            // Writer and monitor depend on the configuration, so it is created first.
            _Config = new LogConfiguration();
            _Writer = new LogWriter(_Config);
            _Monitor = new LogMonitor();
        }

        #region Start

        /// <summary>
        /// Logs the beginning of a SQL command execution.
        /// </summary>
        /// <param name="origin">The code location that triggered the execution.</param>
        /// <param name="executionType">Indicates if the sql was executed as normal, was a cached load, or dirty check</param>
        /// <param name="transactionId">If no transaction is present there is no transaction id</param>
        /// <param name="command">The SQL command parameters to be executed</param>
        public static Guid Start(LogOrigin origin, SqlExecutionType executionType, Guid? transactionId, IDbCommand command)
        {
            // A new id is generated, and the caller must keep it to pass to Stop or Error.
            return Start(Guid.NewGuid(), origin, executionType, transactionId, command);
        }

        /// <summary>
        /// Logs the beginning of a SQL command execution.
        /// </summary>
        /// <param name="logId">The id that will complete this start.</param>
        /// <param name="origin">The code location that triggered the execution.</param>
        /// <param name="executionType">Indicates if the sql was executed as normal, was a cached load, or dirty check</param>
        /// <param name="transactionId">If no transaction is present there is no transaction id</param>
        /// <param name="command">The SQL command parameters to be executed</param>
        public static Guid Start(Guid logId, LogOrigin origin, SqlExecutionType executionType, Guid? transactionId, IDbCommand command)
        {
            // Only the enabled check is under the lock, so the flag can change while a message is
            // built.
            lock (Config.ConfigLock)
            {
                // The id is still returned when logging is off so callers can pass it to Stop
                // unchanged.
                if (!Config.LogEnabled) return logId;
            }

            // Timing starts before the message is built, so formatting time counts toward
            // execution time.
            _Monitor.Add(logId);

            LogMessage message = new(logId);
            message.Append(LogEntryType.Origin, origin);
            message.Append(LogEntryType.ExecutionType, executionType);
            if (transactionId.HasValue)
            {
                message.Append(LogEntryType.TransactionId, transactionId.Value);
            }

            message.Append(LogEntryType.CommandType, command.CommandType);
            message.Append(LogEntryType.CommandText, ToLiteral(command.CommandText));

            // Each parameter is written as name;provider type;direction;value, with line breaks
            // escaped by ToLiteral.
            foreach (IDataParameter p in command.Parameters)
            {
                string paramOut = string.Format("{0};{1};{2};{3}", p.ParameterName, p.ProviderTypeName(), p.Direction, ToLiteral(p.Value));
                message.Append(LogEntryType.ParameterIn, paramOut);
            }

            _Writer.Append(message.ToString());

            return logId;
        }

        #endregion

        #region Error

        /// <summary>
        /// Logs the stop of a timed SQL command when an exception occurred.
        /// </summary>
        /// <param name="id">The id of the start</param>
        /// <param name="ex">The error</param>
        public static void Error(Guid id, Exception ex)
        {
            // No command is passed, so no output parameter values are logged for failures.
            Stop(id, null, SqlExecutionResult.Exception, ex);
        }

        #endregion

        #region Stop

        /// <summary>
        /// Logs the stop of a timed SQL command.
        /// </summary>
        /// <param name="id">The id of the start</param>
        /// <param name="command">The SQL command parameters to be logged</param>
        /// <param name="resultType">The result type indicated from the database provider.</param>
        /// <param name="result">The number of rows returned, affected, or scalar value</param>
        public static void Stop(Guid id, IDbCommand command, SqlExecutionResult resultType, object result)
        {
            // Defaults to final, which ends timing for the id.
            Stop(id, command, resultType, result, true);
        }

        /// <summary>
        /// Logs the stop of a timed SQL command.
        /// </summary>
        /// <param name="id">The id of the start.</param>
        /// <param name="command">The SQL command parameters to be logged.</param>
        /// <param name="resultType">The result type indicated from the datbase provider.</param>
        /// <param name="result">The number of rows returned, affected, or scalar value. (Not When this is just the start of a read.)</param>
        /// <param name="final">True indicates the operation is complete, false indicates more rows are to be read.</param>
        public static void Stop(Guid id, IDbCommand command, SqlExecutionResult resultType, object result, bool final)
        {
            lock (Config.ConfigLock)
            {
                // When logging is disabled the monitor entry from Start is never removed here,
                // which the monitor's pruning bounds.
                if (!Config.LogEnabled) return;
            }

            LogMessage message = new(id);

            message.Append(LogEntryType.Result, resultType + ";" + ToLiteral(result));

            // Out Parameters
            if (command != null)
            {
                foreach (IDataParameter p in command.Parameters)
                {
                    // Output, InputOutput and ReturnValue parameters are all logged after
                    // execution.
                    if (p.Direction != ParameterDirection.Input)
                    {
                        string paramOut = string.Format("{0};{1}", p.ParameterName, ToLiteral(p.Value));
                        message.Append(LogEntryType.ParameterOut, paramOut);
                    }
                }
            }

            // Gives -1 when the id is unknown, for example when Start ran while logging was off.
            message.Append(LogEntryType.ExecutionTime, _Monitor.Get(id, final));
            // Only a final stop removes the id, so partial stops during a read all measure from
            // the same start.
            if (final) message.Append(LogEntryType.Final, null);

            _Writer.Append(message.ToString());
        }

        #endregion

        #region Utility Methods

        private static string ToLiteral(object input)
        {
            // Null and DBNull both log as an empty string, so they cannot be told apart in the
            // log.
            if (input == null || input == DBNull.Value) return "";

            // Escaping line breaks keeps each entry on one line of the file.
            return input.ToString().Replace("\r", "\\r ").Replace("\n", "\\n");
        }

        #endregion
    }
}
