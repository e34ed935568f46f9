/*
 * Runs one SQL statement on a SQLite connection and returns either a single value or the whole
 * result set as XML. Execute reads the parameters, gets a connection from the shared helper, marks
 * success and binds query parameters onto whichever command runs. It then either executes a scalar
 * query or fills a DataSet, and finally has the helper keep or release the connection. A failure
 * writes "false" to the success variable and a message to the error variable when those names are
 * given, and exceptions from the query and release steps are caught.
 */
using System.Data;
using System.Data.SQLite;
using System.Xml;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Database;

public class Sqlite_SelectAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<Sqlite_SelectAction> _logger;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "connection_string",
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
        "param_type_delimiter",
    };

    public Sqlite_SelectAction(
        IWorkflowEngine engine,
        ILogger<Sqlite_SelectAction> logger)
    {
        _engine = engine;
        _logger = logger;
    }

    public string Id => ActionIds.Sqlite_Select.ToString();
    public string Category => "Database";
    public string Subject => "SQLite";
    public string Name => "Select";
    public string LicenseKey => "General";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string connectionStr = parameters.GetParameterResolved("connection_string");
        string sqlQuery = parameters.GetParameterResolved("sql_query");
        string saveResultToFile = parameters.GetParameterResolved("save_result_to_file");
        string saveResultToVariable = parameters.GetParameterResolved("save_result_to_variable").Trim();
        string saveErrorTo = parameters.GetParameterResolved("save_error_to", false, string.Empty).Trim();
        bool reportFindings = _engine.BoolFromString(parameters.GetParameterResolved("report_findings", false, "false"));
        string saveSuccessTo = parameters.GetParameterResolved("save_success_to", false, string.Empty).Trim();
        bool keepConnection = _engine.BoolFromString(parameters.GetParameterResolved("keep_connection", false, "false"));
        bool useExistingConnection = _engine.BoolFromString(parameters.GetParameterResolved("use_existing_connection", false, "false"));
        bool useNewConnectionIfNecessary = _engine.BoolFromString(parameters.GetParameterResolved("use_new_connection_if_necessary", false, "false"));
        bool useScalar = _engine.BoolFromString(parameters.GetParameterResolved("use_scalar", false, "false"));

        // The helper handles the two connection flags. A null result counts as a connection
        // failure, and the action stops before any SQL runs.
        var connectionSqLite = WorkflowExtensionDatabase.TryUseExistingSqliteConnection(useExistingConnection, useNewConnectionIfNecessary, connectionStr, _logger);
        if (connectionSqLite == null)
        {
            if (reportFindings)
            {
                _engine.Reporting.AddFinding(action, null, null, "Error connecting to the database", false, false, false, connectionStr);
            }
            if (!string.IsNullOrEmpty(saveSuccessTo))
            {
                _engine.SetVariable(saveSuccessTo, "false");
            }
            if (!string.IsNullOrEmpty(saveErrorTo))
            {
                _engine.SetVariable(saveErrorTo, "Error connecting to the database");
            }
            return;
        }

        // Success is set before the query, and the branches below only overwrite it. A result-set
        // query that completes therefore keeps "true".
        if (!string.IsNullOrEmpty(saveSuccessTo))
        {
            _engine.SetVariable(saveSuccessTo, "true");
        }

        try
        {
            if (useScalar)
            {
                using var command = new SQLiteCommand(sqlQuery);
                // Bound parameters apply to both the scalar path and the adapter path below.
                WorkflowExtensionDatabase.InsertSqliteQueryParameters(parameters, command);
                command.Connection = connectionSqLite;
                // No rows gives null and success "false". A SQL NULL in the first cell comes back
                // as DBNull and is stored as an empty string with success "true".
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
                using var dataAdapter = new SQLiteDataAdapter(sqlQuery, connectionSqLite);
                // Parameters are added to the adapter's SelectCommand because that is the command
                // Fill executes.
                WorkflowExtensionDatabase.InsertSqliteQueryParameters(parameters, dataAdapter.SelectCommand);
                var dataSet = new DataSet();
                dataAdapter.Fill(dataSet);
                // Fill creates one table for each result set, and GetXml turns the whole DataSet
                // into a single XML string.
                var result = dataSet.GetXml();

                if (!string.IsNullOrEmpty(saveResultToVariable))
                {
                    // With a variable named "rows", the XML goes to "rows_" and "rows_pointer",
                    // and "rows" receives the text "rows_pointer" instead of the XML.
                    _engine.SetVariable(saveResultToVariable + "_", result);
                    _engine.SetVariable(saveResultToVariable + "_pointer", result);
                    _engine.SetVariable(saveResultToVariable, saveResultToVariable + "_pointer");
                }

                if (!string.IsNullOrEmpty(saveResultToFile))
                {
                    // The file write comes after the variables. A failure while loading or saving
                    // leaves them set, and the catch below marks success "false".
                    var dataDoc = new XmlDocument();
                    dataDoc.LoadXml(result);
                    dataDoc.Save(saveResultToFile);
                }
            }
        }
        catch (Exception e)
        {
            // Catches errors from the query, the serialisation and the file write. The SQL text is
            // logged and added to the finding, and the raw exception message goes to the error
            // variable.
            _logger.LogError(e, "Error retrieving or saving XML result from SQL query: {0}", sqlQuery);
            if (reportFindings)
            {
                _engine.Reporting.AddFinding(action, null, null, "Error executing command: ", false, false, false, sqlQuery + " " + e.Message);
            }
            if (!string.IsNullOrEmpty(saveErrorTo))
            {
                _engine.SetVariable(saveErrorTo, e.Message);
            }
            if (!string.IsNullOrEmpty(saveSuccessTo))
            {
                _engine.SetVariable(saveSuccessTo, "false");
            }
        }

        try
        {
            // Runs in its own try after the query step, whether or not that step failed. An
            // exception is logged and written to the error variable with the prefix "Error closing
            // database: ", replacing any query message, while the success variable stays
            // unchanged.
            WorkflowExtensionDatabase.TryKeepConnection(keepConnection, connectionSqLite);
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Error closing database");
            if (!string.IsNullOrEmpty(saveErrorTo))
            {
                _engine.SetVariable(saveErrorTo, "Error closing database: " + e.Message);
            }
        }
    }
}
