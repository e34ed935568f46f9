/*
 * Runs a SQL query against a SQL Server Compact database and stores the result either as a single
 * scalar string or as the XML of a filled DataSet. Execute resolves every parameter and gets a
 * connection through WorkflowExtensionDatabase.TryUseExistingSSCEConnection. On a null connection
 * it only records the failure. With a connection, use_scalar chooses between ExecuteScalar and a
 * SqlCeDataAdapter fill, and the XML result can go to variables and to a file. Exceptions from
 * either branch are caught together. Afterwards the connection is always passed to
 * TryKeepConnection, whose own failures are logged separately.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Xml;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Database
{
    public class SSCE_QueryAction : IWorkflowExtensionAction
    {
        /// <summary>
        /// Every name in this set is read in Execute.
        /// </summary>
        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            "connection_string",
            "password",
            "sql_query",
            "save_result_to_file",
            "save_result_to_variable",
            "report_findings",
            "save_success_to",
            "keep_connection",
            "use_existing_connection",
            "use_scalar",
            "use_new_connection_if_necessary",
            "save_error_to"
        };

        private readonly IWorkflowEngine _engine;
        private readonly ILogger<SSCE_QueryAction> _logger;

        public SSCE_QueryAction(
            IWorkflowEngine engine,
            ILogger<SSCE_QueryAction> logger
        )
        {
            _engine = engine;
            _logger = logger;
        }

        public string Id => ActionIds.SSCE_Query.ToString();
        public string Category => "Database";
        public string Subject => "SQL Compact (SSCE)";
        public string Name => "Select";
        public string LicenseKey => "General";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            string connectionString = parameters.GetParameterResolved("connection_string", false);
            string password = parameters.GetParameterResolved("password", false);
            string sqlQuery = parameters.GetParameterResolved("sql_query", false);
            // Not trimmed, unlike the variable names. Any non-empty path triggers a file write in
            // the DataSet branch.
            string saveResultToFile = parameters.GetParameterResolved("save_result_to_file", false);
            string varToSave = parameters.GetParameterResolved("save_result_to_variable", false).Trim();
            string varTo_errorMessage = parameters.GetParameterResolved("save_error_to", false).Trim();
            bool reportFindings = _engine.BoolFromString(parameters.GetParameterResolved("report_findings", false, "false"));
            string varTo_success = parameters.GetParameterResolved("save_success_to", false).Trim();
            bool keepConnection = _engine.BoolFromString(parameters.GetParameterResolved("keep_connection", false, "false"));
            bool useExistingConnection = _engine.BoolFromString(parameters.GetParameterResolved("use_existing_connection", false, "false"));
            bool useNewConnectionIfNecessary = _engine.BoolFromString(parameters.GetParameterResolved("use_new_connection_if_necessary", false, "false"));
            bool useScalar = _engine.BoolFromString(parameters.GetParameterResolved("use_scalar", false, "false"));

            // A null return means a connection failure. It is reported with the connection string
            // as the finding detail.
            var sqlConnection = WorkflowExtensionDatabase.TryUseExistingSSCEConnection(useExistingConnection, useNewConnectionIfNecessary, connectionString, password, _engine, _logger);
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
                // Success is set to "true" as soon as a connection exists. The scalar branch and
                // the catch block may later change it to "false", while the DataSet branch leaves
                // it "true" unless something throws.
                if (!string.IsNullOrEmpty(varTo_success))
                    _engine.SetVariable(varTo_success, "true");

                try
                {
                    if (useScalar)
                    {
                        var cmd = new System.Data.SqlServerCe.SqlCeCommand(sqlQuery);
                        cmd.Connection = sqlConnection;
                        // ExecuteScalar returns the first column of the first row, or null when
                        // there are no rows. A SQL NULL comes back as DBNull.Value, which is not
                        // null, so it is stored as an empty string and success stays "true".
                        var queryResult = cmd.ExecuteScalar();
                        if (queryResult != null)
                        {
                            if (!string.IsNullOrEmpty(varToSave))
                                _engine.SetVariable(varToSave, queryResult.ToString());


                            if (!string.IsNullOrEmpty(varTo_success))
                                _engine.SetVariable(varTo_success, "true");
                        }
                        else
                        {
                            // With no rows, the result variable is left untouched and keeps
                            // whatever it held before.
                            if (!string.IsNullOrEmpty(varTo_success))
                                _engine.SetVariable(varTo_success, "false");
                        }
                    }
                    else
                    {
                        using (var adapter = new System.Data.SqlServerCe.SqlCeDataAdapter(sqlQuery, sqlConnection))
                        {
                            var data = new DataSet();
                            // Fill adds one DataTable per result set, and GetXml turns the whole
                            // DataSet into a single XML string.
                            adapter.Fill(data);

                            string xml = data.GetXml();

                            if (!string.IsNullOrEmpty(varToSave))
                            {
                                // Three variables are written. For varToSave "rows", both "rows_"
                                // and "rows_pointer" get the XML, and "rows" gets the text
                                // "rows_pointer".
                                _engine.SetVariable(varToSave + "_", xml);
                                _engine.SetVariable(varToSave + "_pointer", xml);
                                _engine.SetVariable(varToSave, varToSave + "_pointer");
                            }

                            if (!string.IsNullOrEmpty(saveResultToFile))
                            {
                                // The XML is parsed into an XmlDocument and written to the given
                                // path. A parse or write error lands in the catch below, after the
                                // variables have already been set.
                                var xmlDoc = new XmlDocument();
                                xmlDoc.LoadXml(xml);
                                xmlDoc.Save(saveResultToFile);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error retrieving or saving XML result from SQL query: {0}", sqlQuery);
                    if (reportFindings)
                        _engine.Reporting.AddFinding(action, null, null, "Error executing command: ", false, false, false, sqlQuery + " " + ex.Message);

                    // This runs after the result variables were written, so a file-save failure
                    // leaves them filled while success becomes "false".
                    if (!string.IsNullOrEmpty(varTo_errorMessage))
                    {
                        _engine.SetVariable(varTo_errorMessage, ex.Message);
                    }
                    if (!string.IsNullOrEmpty(varTo_success))
                        _engine.SetVariable(varTo_success, "false");
                }
                try
                {
                    WorkflowExtensionDatabase.TryKeepConnection(keepConnection, sqlConnection);
                }
                catch (Exception ex)
                {
                    _logger.LogError(ex, "Error closing database");
                    if (!string.IsNullOrEmpty(varTo_errorMessage))
                    {
                        // Unlike the update actions, this message is prefixed with "Error closing
                        // database: ". It replaces any earlier command error text.
                        _engine.SetVariable(varTo_errorMessage, "Error closing database: " + ex.Message);
                    }
                }
            }
        }
    }
}
