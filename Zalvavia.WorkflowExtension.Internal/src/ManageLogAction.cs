/*
 * Passes the workflow's log settings to the engine. Execute resolves three optional parameters:
 * the two flags go through BoolFromString with a false default, and the new log file name defaults
 * to empty. All three are handed to IWorkflowEngine.ManageLog in one call, and that method decides
 * what they mean.
 */
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Internal;

[ExcludeFromCodeCoverage]
public class ManageLogAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<ManageLogAction> _logger;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "delete_log_file",
        "new_log_file",
        "enable_log"
    };

    public ManageLogAction(IWorkflowEngine engine, ILogger<ManageLogAction> logger)
    {
        _engine = engine;
        _logger = logger;
    }

    public string Id { get => ActionIds.ManageLog.ToString(); }

    public string Category { get => "Internal"; }

    public string Subject { get => "Log Output"; }

    public string Name { get => "Manage Log"; }

    public string LicenseKey { get => "General"; }

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        bool deleteLogFile = _engine.BoolFromString(parameters.GetParameterResolved("delete_log_file", false, bool.FalseString));
        bool enableLog = _engine.BoolFromString(parameters.GetParameterResolved("enable_log", false, bool.FalseString));
        string newLogFile = parameters.GetParameterResolved("new_log_file", false, string.Empty);

        // The argument order is enable, delete, new file, which differs from the order in which
        // the values are resolved above.
        _engine.ManageLog(enableLog, deleteLogFile, newLogFile);
    }
}
