/*
 * Runs one SQL statement on a PostgreSQL connection from the shared database helper and returns
 * the outcome to the workflow through engine variables, findings and an optional XML file. Execute
 * reads every parameter first, then gets a connection, marks success as soon as one exists, runs
 * either a single-value query or a full result set, and finally lets the helper keep or release
 * the connection. When a step fails, the success variable gets "false" and the error variable gets
 * a message, if those names were given. Exceptions from the query step and the connection-release
 * step are caught and logged, so they do not leave the method.
 */
using Npgsql;
using System.Data;
using System.Data.Common;
using System.Xml;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Database;

public class PostgreSQL_SelectAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<PostgreSQL_SelectAction> _logger;

    /// <summary>
    /// Parameter names this action accepts; every name read in Execute appears here.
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

    public PostgreSQL_SelectAction(
        IWorkflowEngine engine,
        ILogger<PostgreSQL_SelectAction> logger)
    {
        _engine = engine;
        _logger = logger;
    }

    public string Id => ActionIds.PostgreSQL_Select.ToString();
    public string Category => "Database";
    public string Subject => "PostgreSQL";
    public string Name => "Select";
    public string LicenseKey => "General";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string connectionStr = parameters.GetParameterResolved("connection_string");
        string password = parameters.GetParameterResolved("password");
        string sqlQuery = parameters.GetParameterResolved("sql_query");
        string saveResultToFile = parameters.GetParameterResolved("save_result_to_file");
        string saveResultToVariable = parameters.GetParameterResolved("save_result_to_variable").Trim();
        // Optional flags default to "false" and optional variable names to empty, so leaving a
        // parameter out turns its behaviour off.
        bool reportFindings = _engine.BoolFromString(parameters.GetParameterResolved("report_findings", false, "false"));
        string saveErrorTo = parameters.GetParameterResolved("save_error_to", false, string.Empty).Trim();
        string saveSuccessTo = parameters.GetParameterResolved("save_success_to", false, string.Empty).Trim();
        bool keepConnection = _engine.BoolFromString(parameters.GetParameterResolved("keep_connection", false, "false"));
        bool useExistingConnection = _engine.BoolFromString(parameters.GetParameterResolved("use_existing_connection", false, "false"));
        bool useNewConnectionIfNecessary = _engine.BoolFromString(parameters.GetParameterResolved("use_new_connection_if_necessary", false, "false"));
        bool useScalar = _engine.BoolFromString(parameters.GetParameterResolved("use_scalar", false, "false"));

        // Both connection flags and the credentials go to the shared helper; a null result is
        // treated as a connection failure and ends the action before any SQL runs.
        var connectionPostgreSql = WorkflowExtensionDatabase.TryUseExistingPostgreSqlConnection(useExistingConnection, useNewConnectionIfNecessary, connectionStr, password, _engine, _logger);
        if (connectionPostgreSql == null)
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

        // Success is written as soon as the connection exists. Later steps only overwrite it, so
        // an adapter query that fills without error leaves this "true" in place.
        if (!string.IsNullOrEmpty(saveSuccessTo))
        {
            _engine.SetVariable(saveSuccessTo, "true");
        }

        try
        {
            if (useScalar)
            {
                using var command = new NpgsqlCommand(sqlQuery);
                command.Connection = connectionPostgreSql;
                // ExecuteScalar returns the first column of the first row. No rows gives null,
                // which becomes "false" below, while a SQL NULL comes back as DBNull and is stored
                // as an empty string with success "true".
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
                // Fill loads each result set into its own table, and GetXml serialises the whole
                // DataSet, so several SELECT statements yield several table groups in one XML
                // string.
                using var dataAdapter = new NpgsqlDataAdapter(sqlQuery, connectionPostgreSql);
                var dataSet = new DataSet();
                dataAdapter.Fill(dataSet);
                var result = dataSet.GetXml();

                if (!string.IsNullOrEmpty(saveResultToVariable))
                {
                    // The XML goes into two variables, and the named variable holds only the name
                    // of one of them. For "rows", both "rows_" and "rows_pointer" hold the XML,
                    // while "rows" holds the text "rows_pointer".
                    _engine.SetVariable(saveResultToVariable + "_", result);
                    _engine.SetVariable(saveResultToVariable + "_pointer", result);
                    _engine.SetVariable(saveResultToVariable, saveResultToVariable + "_pointer");
                }

                if (!string.IsNullOrEmpty(saveResultToFile))
                {
                    // The file is written after the variables. A load or save failure here
                    // therefore leaves the variables set, while the catch below turns success to
                    // "false".
                    var dataDoc = new XmlDocument();
                    dataDoc.LoadXml(result);
                    dataDoc.Save(saveResultToFile);
                }
            }
        }
        catch (Exception e)
        {
            // Catches failures from the query, the XML serialisation and the file save alike; the
            // error variable receives the raw exception message.
            _logger.LogError(e, "Error retrieving or saving XML result from SQL query");
            if (reportFindings)
            {
                _engine.Reporting.AddFinding(action, null, null, "Error executing command: ", false, false, false, sqlQuery + " " + e.Message);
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
            // Runs in its own try after the query step, whether or not that step failed. An
            // exception here is logged and overwrites the error variable, but the success variable
            // is left as it was.
            WorkflowExtensionDatabase.TryKeepConnection(keepConnection, connectionPostgreSql);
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
