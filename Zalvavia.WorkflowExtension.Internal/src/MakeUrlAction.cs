/*
 * Turns a workflow file path into a URL and stores it in a workflow variable. Execute resolves the
 * parameters and rejects an empty file or an empty result variable name through the engine's error
 * handler. It then reads the application pool URL and path from engine variables and passes them,
 * with the file, to IO.MakeUrl. The success variable is written only after the result has been
 * stored.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Internal;

[ExcludeFromCodeCoverage]
public class MakeUrlAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<MakeUrlAction> _logger;

    /// <summary>
    /// Parameter names this action declares. report_errors is resolved as optional with a "false"
    /// default; the others use the one-argument overload.
    /// </summary>
    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "file",
        "save_result_to",
        "save_success_to",
        "save_errors_to",
        "report_errors"
    };

    public MakeUrlAction(IWorkflowEngine engine, ILogger<MakeUrlAction> logger)
    {
        _engine = engine;
        _logger = logger;
    }

    public string Id { get => ActionIds.MakeUrl.ToString(); }

    public string Category { get => "Internal"; }

    public string Subject { get => "Reporting"; }

    public string Name { get => "Make URL"; }

    public string LicenseKey { get => "General"; }

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string file = parameters.GetParameterResolved("file");
        string resultVarName = parameters.GetParameterResolved("save_result_to").Trim();
        string successVarName = parameters.GetParameterResolved("save_success_to").Trim();
        string errorVarName = parameters.GetParameterResolved("save_errors_to").Trim();
        bool reportErrors = _engine.BoolFromString(parameters.GetParameterResolved("report_errors", false, "false"));

        // Only this emptiness check trims the file. IO.MakeUrl receives the untrimmed value, so "
        // a.txt" passes with its leading space.
        if (string.IsNullOrEmpty(file.Trim()))
        {
            _engine.HandleError(action, successVarName, errorVarName, reportErrors, string.Empty, "No file specified");
            return;
        }

        if (string.IsNullOrEmpty(resultVarName.Trim()))
        {
            _engine.HandleError(action, successVarName, errorVarName, reportErrors, string.Empty, "No result variable specified");
            return;
        }

        // Both values default to an empty string when the variables are not set. They are read
        // only after validation has passed.
        string url = _engine.GetVariable("r_app_pool_url", string.Empty);
        string localPath = _engine.GetVariable("r_app_pool_path", string.Empty);

        _engine.SetVariable(resultVarName, IO.MakeUrl(file, localPath, url, true));
        if (!string.IsNullOrEmpty(successVarName))
            _engine.SetVariable(successVarName, "true");
    }
}
