/*
 * Runs a single non-query SQL statement against SQL Server and stores the affected-row count in a
 * workflow variable. Execute resolves every parameter first, gets a connection from
 * WorkflowExtensionDatabase.TryUseExistingSqlServerConnection, and then takes either a
 * connection-failure path or a command path. Results reach the workflow only through engine
 * variables named by the caller and, when report_findings is true, through report findings. After
 * the command, whether or not it succeeded, the connection goes to TryKeepConnection. A failure
 * there is logged and written to the error variable without changing the success variable.
 */
using System;
using System.Collections.Generic;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Database
{
    public class SQLServer_UpdateAction : IWorkflowExtensionAction
    {
        /// <summary>
        /// Every name in this set is read by GetParameterResolved in Execute.
        /// </summary>
        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            "connection_string",
            "password",
            "sql_query",
            "save_result_to_variable",
            "report_findings",
            "save_success_to",
            "keep_connection",
            "use_existing_connection",
            "use_new_connection_if_necessary",
            "save_error_to",
            "command_timeout"
        };

        private readonly IWorkflowEngine _engine;
        private readonly ILogger<SQLServer_UpdateAction> _logger;

        public SQLServer_UpdateAction(
            IWorkflowEngine engine,
            ILogger<SQLServer_UpdateAction> logger
        )
        {
            _engine = engine;
            _logger = logger;
        }

        public string Id => ActionIds.SQLServer_Update.ToString();
        public string Category => "Database";
        public string Subject => "SQL Server";
        public string Name => "Query";
        public string LicenseKey => "General";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            string connectionString = parameters.GetParameterResolved("connection_string", false);
            string password = parameters.GetParameterResolved("password", false);
            string sqlQuery = parameters.GetParameterResolved("sql_query", false);
            // Variable names are trimmed, so a name made only of spaces counts as empty and that
            // variable is never written.
            string varToSave = parameters.GetParameterResolved("save_result_to_variable", false).Trim();
            bool reportFindings = _engine.BoolFromString(parameters.GetParameterResolved("report_findings", false, "false"));
            string varTo_errorMessage = parameters.GetParameterResolved("save_error_to", false).Trim();
            string varTo_success = parameters.GetParameterResolved("save_success_to", false).Trim();
            bool keepConnection = _engine.BoolFromString(parameters.GetParameterResolved("keep_connection", false, "false"));
            bool useExistingConnection = _engine.BoolFromString(parameters.GetParameterResolved("use_existing_connection", false, "false"));
            bool useNewConnectionIfNecessary = _engine.BoolFromString(parameters.GetParameterResolved("use_new_connection_if_necessary", false, "false"));
            // Empty or unparseable timeout text falls back to -1, which leaves the command's
            // default timeout in place. Example: "1200" gives 1200 seconds, while "" or "abc"
            // gives -1. An explicit "-1" is also treated as unset.
            string commandTimeoutStr = parameters.GetParameterResolved("command_timeout", false).Trim();
            int commandTimeout;
            if (!int.TryParse(commandTimeoutStr, out commandTimeout))
                commandTimeout = -1;

            // A null return is handled below as a connection failure, and no command is attempted
            // in that case.
            var sqlConnection = WorkflowExtensionDatabase.TryUseExistingSqlServerConnection(useExistingConnection, useNewConnectionIfNecessary, connectionString, password, _engine, _logger);

            if (sqlConnection == null)
            {
                if (reportFindings)
                    _engine.Reporting.AddFinding(action, null, null, "Error connecting database", false, false, false, connectionString);
                if (!string.IsNullOrEmpty(varTo_success))
                    _engine.SetVariable(varTo_success, "false");

                if (!string.IsNullOrEmpty(varTo_errorMessage))
                {
                    _engine.SetVariable(varTo_errorMessage, "Error connecting to database");
                }
            }
            else
            {
                try
                {
                    using (var cmd = new System.Data.SqlClient.SqlCommand(sqlQuery))
                    {
                        cmd.Connection = sqlConnection;
                        // Any other negative value reaches CommandTimeout, which throws
                        // ArgumentException. The catch below reports that as a command error.
                        if (commandTimeout != -1)
                        {
                            // valor em segundos ex 1200
                            cmd.CommandTimeout = commandTimeout;
                        }
                        // ExecuteNonQuery returns the rows affected by INSERT, UPDATE or DELETE
                        // and -1 for other statements, so "-1" can end up in the result variable.
                        int changes = cmd.ExecuteNonQuery();
                        if (!string.IsNullOrEmpty(varToSave))
                            _engine.SetVariable(varToSave, changes.ToString());

                        // Reached only when the statement ran without throwing.
                        if (!string.IsNullOrEmpty(varTo_success))
                            _engine.SetVariable(varTo_success, "true");
                    }
                }
                catch (Exception ex)
                {
                    // Failures from setting the timeout or from executing all end here. The
                    // finding detail joins the SQL text and the exception message with a space.
                    _logger.LogError(ex, "Error executing SQL command: {0}", sqlQuery);
                    if (reportFindings)
                        _engine.Reporting.AddFinding(action, null, null, "Error executing command: ", false, false, false, sqlQuery + " " + ex.Message);

                    if (!string.IsNullOrEmpty(varTo_success))
                        _engine.SetVariable(varTo_success, "false");

                    if (!string.IsNullOrEmpty(varTo_errorMessage))
                    {
                        _engine.SetVariable(varTo_errorMessage, ex.Message);
                    }
                }

                try
                {
                    // Placed after the try/catch so the keep_connection choice is applied on both
                    // the success and failure paths.
                    WorkflowExtensionDatabase.TryKeepConnection(keepConnection, sqlConnection);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error closing database");
                    // This overwrites any error message from the command, while the success
                    // variable keeps the value set above.
                    if (!string.IsNullOrEmpty(varTo_errorMessage))
                    {
                        _engine.SetVariable(varTo_errorMessage, ex.Message);
                    }
                }
            }
        }
    }
}
