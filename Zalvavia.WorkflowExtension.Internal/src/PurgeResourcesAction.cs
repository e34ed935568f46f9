/*
 * Asks the workflow engine listener for a given job to purge the resources selected by culture,
 * name and scope, and records whether it succeeded. Execute resolves the parameters, then gets the
 * listener from the job id and calls PurgeResourcesBool inside one try block. A failure in either
 * the lookup or the purge therefore reaches the same handler. That handler passes a localized
 * message and the exception to HandleError.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Internal;

[ExcludeFromCodeCoverage]
public class PurgeResourcesAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<PurgeResourcesAction> _logger;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "job_id",
        "culture",
        "resource_name",
        "scope",
        "save_success_to",
        "report_error",
        "save_error_to"
    };

    public PurgeResourcesAction(IWorkflowEngine engine, ILogger<PurgeResourcesAction> logger)
    {
        _engine = engine;
        _logger = logger;
    }

    public string Id { get => ActionIds.PurgeResources.ToString(); }

    public string Category { get => "Internal"; }

    public string Subject { get => "Workflow Engine"; }

    public string Name { get => "Purge resources"; }

    public string LicenseKey { get => "General"; }

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string jobID = parameters.GetParameterResolved("job_id");
        string culture = parameters.GetParameterResolved("culture");
        string name = parameters.GetParameterResolved("resource_name");
        string scope = parameters.GetParameterResolved("scope");
        string successVarName = parameters.GetParameterResolved("save_success_to").Trim();
        bool reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));
        string errorVarName = parameters.GetParameterResolved("save_error_to").Trim();

        try
        {
            // Culture, name and scope are passed as resolved, without trimming or checks; the
            // listener decides what empty values select.
            bool success = _engine.GetEngineListener(jobID).PurgeResourcesBool(culture, name, scope);
            if (!string.IsNullOrEmpty(successVarName))
            {
                // bool.ToString gives "True" or "False"; lowering it stores "true" or "false",
                // which matches the literal "true" that the other actions write.
                _engine.SetVariable(successVarName, success.ToString().ToLower());
            }
        }
        catch (Exception e)
        {
            // The localized text is looked up under the given key, with the English sentence as
            // the fallback, and the caught exception is passed along.
            _engine.HandleError(action, successVarName, errorVarName, reportError, string.Empty, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_error_accessing_workflow_engine", "Accessing remote Workflow Engine failed."), e);
        }
    }
}
