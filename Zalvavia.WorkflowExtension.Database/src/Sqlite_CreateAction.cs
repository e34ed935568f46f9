/*
 * Creates a SQLite database file at a path given by the workflow and reports the outcome through
 * optional success and error variables. Both variables are reset first, to "false" and to empty,
 * so a value left by an earlier step is not read as this step's result. Only a completed
 * CreateFile turns success to "true".
 */
using System.Data.SQLite;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Database;

public class Sqlite_CreateAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<Sqlite_CreateAction> _logger;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "database_path",
        "report_findings",
        "save_success_to",
        "save_error_to",
    };

    public Sqlite_CreateAction(
        IWorkflowEngine engine,
        ILogger<Sqlite_CreateAction> logger)
    {
        _engine = engine;
        _logger = logger;
    }

    public string Id => ActionIds.Sqlite_Create.ToString();
    public string Category => "Database";
    public string Subject => "SQLite";
    public string Name => "Create";
    public string LicenseKey => "General";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string databasePath = parameters.GetParameterResolved("database_path");
        bool reportFindings = _engine.BoolFromString(parameters.GetParameterResolved("report_findings", false, "false"));
        string saveErrorTo = parameters.GetParameterResolved("save_error_to", false, string.Empty).Trim();
        string saveSuccessTo = parameters.GetParameterResolved("save_success_to", false, string.Empty).Trim();

        if (!string.IsNullOrEmpty(saveSuccessTo))
        {
            _engine.SetVariable(saveSuccessTo, "false");
        }

        if (!string.IsNullOrEmpty(saveErrorTo))
        {
            _engine.SetVariable(saveErrorTo, string.Empty);
        }

        // An empty or missing path stops the action before any file call. The engine's HandleError
        // receives the variable names, the findings flag and a localized message with its default
        // text.
        if (string.IsNullOrEmpty(databasePath))
        {
            _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportFindings,
                string.Empty, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_database_connection_string_empty", "Database path is empty."), null);
            return;
        }

        try
        {
            // An exception from file creation goes to HandleError together with the exception
            // object, and the action returns with success still "false".
            SQLiteConnection.CreateFile(databasePath);
        }
        catch (Exception e)
        {
            _engine.HandleError(action, saveSuccessTo, saveErrorTo, reportFindings,
                string.Empty,
                _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_database_error_creating_database", "Error creating the database."),
                e);
            return;
        }

        if (!string.IsNullOrEmpty(saveSuccessTo))
        {
            _engine.SetVariable(saveSuccessTo, "true");
        }
    }
}
