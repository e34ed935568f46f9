/*
 * Runs one SQL statement on a SQLite connection and stores only its scalar result, reporting
 * success and errors through optional engine variables. The order is: read the parameters, get a
 * connection from the shared helper, mark success, bind query parameters and execute, then keep or
 * release the connection. Nothing is serialised; the first column of the first row, if any, is the
 * only data returned.
 */
using System.Data.SQLite;
using System.Data.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Database;

public class Sqlite_QueryAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<Sqlite_QueryAction> _logger;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "connection_string",
        "sql_query",
        "save_result_to_variable",
        "report_findings",
        "save_success_to",
        "keep_connection",
        "use_existing_connection",
        "use_new_connection_if_necessary",
        "save_error_to",
        "param_type_delimiter",
    };

    public Sqlite_QueryAction(
        IWorkflowEngine engine,
        ILogger<Sqlite_QueryAction> logger)
    {
        _engine = engine;
        _logger = logger;
    }

    public string Id => ActionIds.Sqlite_Query.ToString();
    public string Category => "Database";
    public string Subject => "SQLite";
    public string Name => "Query";
    public string LicenseKey => "General";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string connectionStr = parameters.GetParameterResolved("connection_string");
        string sqlQuery = parameters.GetParameterResolved("sql_query");
        string saveResultToVariable = parameters.GetParameterResolved("save_result_to_variable").Trim();
        string saveErrorTo = parameters.GetParameterResolved("save_error_to", false, string.Empty).Trim();
        bool reportFindings = _engine.BoolFromString(parameters.GetParameterResolved("report_findings", false, "false"));
        string saveSuccessTo = parameters.GetParameterResolved("save_success_to", false, string.Empty).Trim();
        bool keepConnection = _engine.BoolFromString(parameters.GetParameterResolved("keep_connection", false, "false"));
        bool useExistingConnection = _engine.BoolFromString(parameters.GetParameterResolved("use_existing_connection", false, "false"));
        bool useNewConnectionIfNecessary = _engine.BoolFromString(parameters.GetParameterResolved("use_new_connection_if_necessary", false, "false"));

        // SQLite takes only the connection string, with no separate password. A null result is
        // treated as a failed connection and ends the action before any SQL runs.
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

        // Success is written before the query runs, and only the catch below turns it back to
        // "false".
        if (!string.IsNullOrEmpty(saveSuccessTo))
        {
            _engine.SetVariable(saveSuccessTo, "true");
        }

        try
        {
            using (var command = new SQLiteCommand(sqlQuery))
            {
                // The helper receives the full action parameter set and the command before
                // execution, so whatever it adds is in place when the statement runs.
                WorkflowExtensionDatabase.InsertSqliteQueryParameters(parameters, command);
                command.Connection = connectionSqLite;
                // ExecuteScalar also runs statements that return no rows, such as INSERT or
                // UPDATE, and then yields null.
                var resultQuery = command.ExecuteScalar();

                if (!string.IsNullOrEmpty(saveResultToVariable))
                {
                    // Here a null result is not treated as failure: a null value is stored and
                    // success stays "true". A SQL NULL arrives as DBNull and is stored as an empty
                    // string.
                    _engine.SetVariable(saveResultToVariable, resultQuery?.ToString());
                }
                if (!string.IsNullOrEmpty(saveSuccessTo))
                {
                    _engine.SetVariable(saveSuccessTo, "true");
                }
            }
        }
        catch (Exception e)
        {
            // The SQL text is logged with the exception, and the error variable gets the exception
            // message before success is set to "false".
            _logger.LogError(e, "Error running the SQL query: {0}", sqlQuery);
            if (reportFindings)
            {
                _engine.Reporting.AddFinding(action, null, null, "Error executing command: ", false, false, false,
                    sqlQuery + " " + e.Message);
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
            // Release runs in its own try after the query step. Its error message is prefixed with
            // "Error closing database: " and replaces any query error already written, while the
            // success variable is left as it was.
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
