/*
 * Runs a SQL SELECT through a ZALVAVIA.Data connection and returns either one scalar value or the
 * whole result set as DataSet XML. Execute resolves its settings and gets a connection for the
 * given provider from WorkflowExtensionDatabase. It marks success early, then takes the scalar or
 * the table path. Errors set the success variable back to "false" and store the message. The
 * connection is finally passed to TryKeepConnection on every path that reached a connection.
 */
using Zalvavia.Data;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Xml;

namespace Zalvavia.Workflow.Extension.Database
{
    /// <summary>
    /// The action is stateless apart from the injected engine and logger.
    /// </summary>
    public class ZalvaviaData_SelectAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine = null!;
        private readonly ILogger<ZalvaviaData_SelectAction> _logger = null!;

        public string Id
        {
            get { return ActionIds.ZalvaviaData_Select.ToString(); }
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
            get { return "Select"; }
        }

        public string LicenseKey
        {
            get { return "General"; }
        }

        public IEnumerable<string> Parameters { get; } = new HashSet<string>()
        {
            "connection_string", "password", "sql_query", "save_result_to_file",
            "save_result_to_variable", "report_findings",
            "save_success_to", "keep_connection", "use_existing_connection", "use_scalar", "use_new_connection_if_necessary",
            "save_error_to", "provider"
        };

        public ZalvaviaData_SelectAction(IWorkflowEngine engine, ILogger<ZalvaviaData_SelectAction> logger)
        {
            _engine = engine;
            _logger = logger;
        }

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            var connection_string = parameters.GetParameterResolved("connection_string", false);
            var password = parameters.GetParameterResolved("password", false);
            var sql = parameters.GetParameterResolved("sql_query", false);
            var xml_file = parameters.GetParameterResolved("save_result_to_file", false);
            var result_variablename = parameters.GetParameterResolved("save_result_to_variable", false).Trim();
            // Unlike the other flags, report_findings is resolved without a "false" default, so an
            // absent value is whatever the resolver and BoolFromString make of it.
            var report_findings = _engine.BoolFromString(parameters.GetParameterResolved("report_findings", false));
            string save_error_to = parameters.GetParameterResolved("save_error_to", false).Trim(),
                save_success_to = parameters.GetParameterResolved("save_success_to", false).Trim();

            var keep_connection = _engine.BoolFromString(parameters.GetParameterResolved("keep_connection", false, "false"));
            var try_use_existing_connection = _engine.BoolFromString(parameters.GetParameterResolved("use_existing_connection", false, "false"));
            var try_use_new_connection = _engine.BoolFromString(parameters.GetParameterResolved("use_new_connection_if_necessary", false, "false"));
            var use_scalar = _engine.BoolFromString(parameters.GetParameterResolved("use_scalar", false, "false"));
            // The provider is not trimmed here, unlike in the Query action.
            var provider = parameters.GetParameterResolved("provider", false, string.Empty);

            // Connection reuse follows the same two flags as the other database actions.
            var db = WorkflowExtensionDatabase.TryUseExistingConnection(try_use_existing_connection, try_use_new_connection, connection_string, password, provider, _engine, _logger);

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

            // Success is assumed as soon as the connection exists. The branches below overwrite it
            // on a null scalar or an exception.
            if (!string.IsNullOrEmpty(save_success_to))
            {
                _engine.SetVariable(save_success_to, "true");
            }

            try
            {
                // The scalar path stores only the first column of the first row and never writes
                // the XML file.
                if(use_scalar == true)
                {
                    //Execute scalar value
                    object? scalar = db.GetScalarValue(sql);
                    if (scalar != null) //Result is the first column of the first row. Null if no result. 
                    {
                        //Add result to variable
                        if (!string.IsNullOrEmpty(result_variablename))
                        {
                            _engine.SetVariable(result_variablename, scalar.ToString());
                        }

                        //Set save_success_to variable
                        if (!string.IsNullOrEmpty(save_success_to))
                        {
                            _engine.SetVariable(save_success_to, "true");
                        }
                    }
                    else if (!string.IsNullOrEmpty(save_success_to))
                    {
                        _engine.SetVariable(save_success_to, "false");
                    }
                }
                else
                {
                    //Execute Sql query and get a result set
                    string? result = db.GetDataTable(sql).DataSet?.GetXml();

                    // Add result to variable
                    if (!string.IsNullOrEmpty(result_variablename))
                    {
                        // Three variables are written. For the name "rows", "rows_" and
                        // "rows_pointer" both hold the XML, and "rows" itself holds the text
                        // "rows_pointer".
                        _engine.SetVariable(result_variablename + "_", result);
                        _engine.SetVariable(result_variablename + "_pointer", result);
                        _engine.SetVariable(result_variablename, result_variablename + "_pointer");
                    }

                    // Save result to file
                    if (!string.IsNullOrEmpty(xml_file))
                    {
                        // The XML string is parsed again only so that XmlDocument can write it to
                        // the file. A parse or save failure goes to the catch block.
                        var document = new XmlDocument();
                        document.LoadXml(result);
                        document.Save(xml_file);
                    }
                }
            }
            catch (Exception ex)
            {
                // Catches failures from the query, the XML conversion and the file save.
                _logger.LogError(ex, "Error retrieving or saving XML result from SQL query");

                if (report_findings)
                {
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
                // Runs after both the success and the error path. Its own failure replaces the
                // error variable but does not change the success variable.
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
