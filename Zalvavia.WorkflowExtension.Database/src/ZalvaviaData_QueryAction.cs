/*
 * Runs a non-query SQL command through a ZALVAVIA.Data connection and stores the returned count in
 * a workflow variable. Execute reads its settings and gets a connection for the given provider
 * from WorkflowExtensionDatabase. It applies an optional command timeout, then runs
 * ExecuteCommand. Failures are reported through findings and through the success and error
 * variables. The connection then goes to TryKeepConnection whether or not the command succeeded.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data.Common;

namespace Zalvavia.Workflow.Extension.Database
{
    /// <summary>
    /// Apart from its injected engine and logger, the action keeps no state between calls.
    /// </summary>
    public class ZalvaviaData_QueryAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine = null!;
        private readonly ILogger<ZalvaviaData_QueryAction> _logger = null!;

        public string Id
        {
            get { return ActionIds.ZalvaviaData_Query.ToString(); }
        }

        public string Category
        {
            get { return "Database"; }
        }

        public string Subject
        {
            get { return "ZALVAVIA.Data"; }
        }

        public string Name
        {
            get { return "Query"; }
        }

        public string LicenseKey
        {
            get { return "General"; }
        }

        /// <summary>
        /// Compared with the Select action, this set adds "command_timeout" and has no file or
        /// scalar options.
        /// </summary>
        public IEnumerable<string> Parameters { get; } = new HashSet<string>()
        {
            "connection_string", "password", "sql_query", "save_result_to_variable",
            "report_findings", "save_success_to", "keep_connection", "use_existing_connection", "use_new_connection_if_necessary",
            "save_error_to", "command_timeout",
            "provider"
        };

        public ZalvaviaData_QueryAction(IWorkflowEngine engine, ILogger<ZalvaviaData_QueryAction> logger)
        {
            _engine = engine;
            _logger = logger;
        }

        /// <summary>
        /// Unlike the Select and Oracle actions, this one sets the success variable to "true" only
        /// after the command has returned.
        /// </summary>
        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            var connection_string = parameters.GetParameterResolved("connection_string", false);
            var password = parameters.GetParameterResolved("password", false);
            var sql = parameters.GetParameterResolved("sql_query", false);
            var result_variablename = parameters.GetParameterResolved("save_result_to_variable", false).Trim();
            var report_findings = _engine.BoolFromString(parameters.GetParameterResolved("report_findings", false, "false"));
            string save_success_to = parameters.GetParameterResolved("save_success_to", false).Trim(),
                save_error_to = parameters.GetParameterResolved("save_error_to", false).Trim();

            var keep_connection = _engine.BoolFromString(parameters.GetParameterResolved("keep_connection", false, "false"));
            var try_use_existing_connection = _engine.BoolFromString(parameters.GetParameterResolved("use_existing_connection", false, "false"));
            var try_use_new_connection = _engine.BoolFromString(parameters.GetParameterResolved("use_new_connection_if_necessary", false, "false"));

            // Missing parameters resolve to an empty string, which then fails int.TryParse below.
            var command_timeout_raw = parameters.GetParameterResolved("command_timeout", false, string.Empty).Trim();
            var provider = parameters.GetParameterResolved("provider", false, string.Empty).Trim();
            // A value that is not a number, or is empty, becomes -1, which means the connection's
            // timeout is left as it is. For example, "30" sets 30, while "abc" and "-1" both leave
            // the timeout unchanged.
            if(!int.TryParse(command_timeout_raw, out int command_timeout)) command_timeout = -1;

            // The provider string is trimmed before being passed on, together with the reuse
            // flags, to choose or open the connection.
            var db = WorkflowExtensionDatabase.TryUseExistingConnection(try_use_existing_connection, try_use_new_connection, connection_string, password, provider, _engine, _logger);

            // Without a connection, the finding records the connection string as its detail and
            // the error variable gets a fixed English text rather than an exception message.
            if (db == null)
            {
                if (report_findings)
                {
                    _engine.Reporting.AddFinding(action, null, null, "Error connecting database", false, false, false, connection_string);
                }

                if (!string.IsNullOrEmpty(save_success_to))
                {
                    _engine.SetVariable(save_success_to, "false");
                }

                //Add error message to a variable
                if (!string.IsNullOrEmpty(save_error_to))
                {
                    _engine.SetVariable(save_error_to, "Error connecting to database");
                }
                return;
            }

            try
            {
                if (command_timeout != -1)
                {
                    // The timeout is set on the connection object itself, so a kept connection
                    // carries it into later uses.
                    db.CommandTimeout = command_timeout;
                }

                // The integer that ExecuteCommand returns is the only result stored; no rows are
                // read.
                int rowsAffected = db.ExecuteCommand(sql);                

                // Add result to variable
                if (!string.IsNullOrEmpty(result_variablename))
                {
                    _engine.SetVariable(result_variablename, rowsAffected.ToString());
                }

                //Set save_success_to variable, assume success
                if (!string.IsNullOrEmpty(save_success_to))
                {
                    _engine.SetVariable(save_success_to, "true");
                }
            }
            catch (Exception ex)
            {
                // The SQL text is logged with the exception, so the log shows which statement
                // failed.
                _logger.LogError(ex, "Error executing SQL command: {0}", sql);

                if (report_findings)
                {
                    // The finding detail joins the SQL text and the exception message with a
                    // single space.
                    _engine.Reporting.AddFinding(action, null, null, $"Error executing command: ", false, false, false, sql + " " + ex.Message);
                }

                //Set save_success_to variable, assume failure
                if (!string.IsNullOrEmpty(save_success_to))
                {
                    _engine.SetVariable(save_success_to, "false");
                }

                //Set save_error_to variable
                if (!string.IsNullOrEmpty(save_error_to))
                {
                    _engine.SetVariable(save_error_to, ex.Message);
                }
            }

            try
            {
                // Runs on both paths. A failure here overwrites the error variable with the
                // closing error.
                WorkflowExtensionDatabase.TryKeepConnection(keep_connection, db);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Error closing database");
                //Set save_error_to variable
                if (!string.IsNullOrEmpty(save_error_to))
                {
                    _engine.SetVariable(save_error_to, ex.Message);
                }
            }
        }
    }
}
