/*
 * Runs one SQL statement on a SQL Server connection from the shared database helper and returns
 * either a single value or the whole result set as XML. Execute reads the parameters, including an
 * optional command timeout, then gets a connection and marks success once one exists. It then
 * queries through a command or a data adapter, and afterwards has the helper keep or release the
 * connection. A failure sets the success variable to "false" and writes a message to the error
 * variable, when those are named, and the query and release steps catch their own exceptions.
 */
using System.Data.SqlClient;
using System.Data;
using System.Data.Common;
using System.Xml;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Database;

public class SQLServer_QueryAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<SQLServer_QueryAction> _logger;

    /// <summary>
    /// Accepted parameter names; command_timeout is the only one beyond the PostgreSQL-style set.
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
        "save_error_to",
        "command_timeout"
    };

    public SQLServer_QueryAction(
        IWorkflowEngine engine,
        ILogger<SQLServer_QueryAction> logger)
    {
        _engine = engine;
        _logger = logger;
    }

    public string Id => ActionIds.SQLServer_Query.ToString();
    public string Category => "Database";
    public string Subject => "SQL Server";
    public string Name => "Select";
    public string LicenseKey => "General";
    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string connectionStr = parameters.GetParameterResolved("connection_string");
        string password = parameters.GetParameterResolved("password");
        string sqlQueryStr = parameters.GetParameterResolved("sql_query");
        string saveResultToFile = parameters.GetParameterResolved("save_result_to_file");
        string saveResultToVariable = parameters.GetParameterResolved("save_result_to_variable").Trim();
        bool reportFindings = _engine.BoolFromString(parameters.GetParameterResolved("report_findings", false, "false"));
        string saveSuccessTo = parameters.GetParameterResolved("save_success_to", false, string.Empty).Trim();
        string saveErrorTo = parameters.GetParameterResolved("save_error_to", false, string.Empty).Trim();
        bool keepConnection = _engine.BoolFromString(parameters.GetParameterResolved("keep_connection", false, "false"));
        bool useExistingConnection = _engine.BoolFromString(parameters.GetParameterResolved("use_existing_connection", false, "false"));
        bool useNewConnectionIfNecessary = _engine.BoolFromString(parameters.GetParameterResolved("use_new_connection_if_necessary", false, "false"));
        bool useScalar = _engine.BoolFromString(parameters.GetParameterResolved("use_scalar", false, "false"));
        // Example: "30" parses to 30 seconds. An empty value or "abc" fails to parse and leaves
        // -1, the marker for "no timeout given", so an entered "-1" is treated exactly like no
        // value.
        if (!int.TryParse(parameters.GetParameterResolved("command_timeout", false, string.Empty).Trim(), out var commandTimeout))
        {
            commandTimeout = -1;
        }

        // Connection reuse or creation is left to the helper; a null result counts as a connection
        // failure and ends the action before any SQL runs.
        var connectionSqlServer = WorkflowExtensionDatabase.TryUseExistingSqlServerConnection(useExistingConnection, useNewConnectionIfNecessary, connectionStr, password, _engine, _logger);
        if (connectionSqlServer == null)
        {
            if (reportFindings)
            {
                _engine.Reporting.AddFinding(action, null, null, "Error connecting database", false, false, false, connectionStr);
            }
            if (!string.IsNullOrEmpty(saveSuccessTo))
            {
                _engine.SetVariable(saveSuccessTo, "false");
            }
            if (!string.IsNullOrEmpty(saveErrorTo))
            {
                _engine.SetVariable(saveErrorTo, "Error connecting to database");
            }
            return;
        }

        // Success is set here, before the query. The branches below only replace it, so a
        // result-set query that completes keeps this "true".
        if (!string.IsNullOrEmpty(saveSuccessTo))
        {
            _engine.SetVariable(saveSuccessTo, "true");
        }

        try
        {
            if (useScalar)
            {
                using var command = new SqlCommand(sqlQueryStr);
                command.Connection = connectionSqlServer;
                // The timeout is only applied when one was given; otherwise the provider default
                // is used.
                if (commandTimeout != -1)
                {
                    command.CommandTimeout = commandTimeout;
                }
                // A query returning no rows gives null and sets success to "false". A SQL NULL in
                // the first cell arrives as DBNull, which is not null, so it is stored as an empty
                // string with success "true".
                var resultQuery = command.ExecuteScalar();
                if (resultQuery != null)
                {
                    if (!string.IsNullOrEmpty(saveResultToVariable))
                    {
                        _engine.SetVariable(saveResultToVariable, resultQuery.ToString());
                    }
                    if (!string.IsNullOrEmpty(saveSuccessTo))
                    {
                        _engine.SetVariable(saveSuccessTo, "true");
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(saveSuccessTo))
                    {
                        _engine.SetVariable(saveSuccessTo, "false");
                    }
                }
            }
            else
            {
                // The timeout goes on the adapter's SelectCommand because Fill runs that command;
                // the -1 check follows the same rule as the scalar branch.
                using var dataAdapter = new SqlDataAdapter(sqlQueryStr, connectionSqlServer);
                if (commandTimeout != -1)
                {
                    dataAdapter.SelectCommand.CommandTimeout = commandTimeout;
                }
                var dataSet = new DataSet();
                dataAdapter.Fill(dataSet);
                // Each result set becomes its own table, and GetXml serialises all of them into
                // one string.
                var result = dataSet.GetXml();

                if (!string.IsNullOrEmpty(saveResultToVariable))
                {
                    // For a variable named "rows", the XML lands in "rows_" and "rows_pointer",
                    // and "rows" itself receives the text "rows_pointer" rather than the XML.
                    _engine.SetVariable(saveResultToVariable + "_", result);
                    _engine.SetVariable(saveResultToVariable + "_pointer", result);
                    _engine.SetVariable(saveResultToVariable, saveResultToVariable + "_pointer");
                }

                if (!string.IsNullOrEmpty(saveResultToFile))
                {
                    // The file is saved after the variables are set. A save failure therefore
                    // leaves them set, while the catch below writes "false" to the success
                    // variable.
                    var dataDoc = new XmlDocument();
                    dataDoc.LoadXml(result);
                    dataDoc.Save(saveResultToFile);
                }
            }
        }
        catch (Exception e)
        {
            // Catches errors from the query, the serialisation and the file write. The SQL text is
            // logged and added to the finding, and the error variable gets the exception message.
            _logger.LogError(e, "Error retrieving or saving XML result from SQL query: {0}", sqlQueryStr);
            if (reportFindings)
            {
                _engine.Reporting.AddFinding(action, null, null, "Error executing command: ", false, false, false, sqlQueryStr + " " + e.Message);
            }

            if (!string.IsNullOrEmpty(saveSuccessTo))
            {
                _engine.SetVariable(saveSuccessTo, "false");
            }

            if (!string.IsNullOrEmpty(saveErrorTo))
            {
                _engine.SetVariable(saveErrorTo, e.Message);
            }
        }

        try
        {
            // Release runs in its own try after the query step, whether or not that step failed.
            // An exception here overwrites the error variable but does not change the success
            // variable.
            WorkflowExtensionDatabase.TryKeepConnection(keepConnection, connectionSqlServer);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error closing database");
            if (!string.IsNullOrEmpty(saveErrorTo))
            {
                _engine.SetVariable(saveErrorTo, e.Message);
            }
        }
    }
}
