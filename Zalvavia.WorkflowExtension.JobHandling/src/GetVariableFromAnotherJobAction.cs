using System;
using System.Collections.Generic;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.JobHandling;

/// <summary>
/// Workflow action that reads a variable from another running job through its engine listener.
/// </summary>
public class GetVariableFromAnotherJobAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<GetVariableFromAnotherJobAction> _logger;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "job_id",    // id of the job to get the job from (only possible if job has been ran before by the current workflow and yet not been deleted)
        "variable_name", // variable name to retrieve
        "save_value_to", // variable where to store the value in
        "report_error", // set to true to create a finding containing information about any (possible) error(s)
        "save_success_to", // Workflow parameter to save the result of the job into ("true"/"false")
        "save_error_to"    // Workflow parameter to save possible error message into
    };

    /**
     * Constructor
     */
    public GetVariableFromAnotherJobAction(IWorkflowEngine engine, ILogger<GetVariableFromAnotherJobAction> logger)
    {
        _engine = engine;
        _logger = logger;
    }

    /**
     * Defines the id to be used when choosing this action.
     */
    public string Id => ActionIds.GetVariableFromAnotherJob.ToString();
    /**
     * Defines a category used to group actions. Use "Extends" if action should be shown in the extends list.
     */
    public string Category => "Internal";

    /**
     * Groups in the action list the custom action will appear.
     * Value should be defined using PascalCase, for example "Basic" or "SavedFilter".
     * Given subjects will be shown in the action list ordered according to the action list order.
     */
    public string Subject => "Job Control";
    /**
     * Defines a displayed name which appear in menus.
     */
    public string Name => "Get Variable from another Job";

    /*
     * Defines the license key categories required to use this action.
     * Existing license categories are:
     *  General, Report, Common, Shaper, Web, Export, Runtime
     */
    public string LicenseKey => "General";
    /*
     * Execute the instructions programmed by this action.
     * <paramref name="action"/> Contains all information about the executed action instance like input and output paths.
     * <paramref name="parameters"/> All parameters defined on XAML side are available here by using the parameter name.
     *      GetParameterResolved("parameter_name") will resolve any variables found in the given parameter.
     *      GetParameter("parameter_name") will return the parameter content without resolving variables.
     */
    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var jobId = parameters.GetParameterResolved("job_id");
        var variableName = parameters.GetParameterResolved("variable_name");
        var saveAs = parameters.GetParameterResolved("save_value_to").Trim();
        var reportErrors = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));
        var saveSuccessTo = parameters.GetParameterResolved("save_success_to").Trim();
        var saveErrorTo = parameters.GetParameterResolved("save_error_to").Trim();

        // Both job_id and variable_name are required; unlike other job actions there is no
        // fallback to the current job.
        if (string.IsNullOrEmpty(jobId) || string.IsNullOrEmpty(variableName))
        {
            _logger.LogError("Job id and/or variable name not given.");
            if (!string.IsNullOrEmpty(saveErrorTo))
            {
                // The finding title says "Could not update setting" while the detail text names
                // the missing inputs.
                _engine.SetVariable(saveErrorTo, "Job Id and/or variable name not provided.");
            }
            if (reportErrors)
            {
                _engine.Reporting.AddFinding(action, null, null, "Could not update setting", false, false, false,
                    new[] { "Job Id and/or variable name not provided." });
            }
            if (!string.IsNullOrEmpty(saveSuccessTo))
            {
                _engine.SetVariable(saveSuccessTo, "false");
            }
            return;
        }

        try
        {
            // The listener is looked up by job id; an unknown or finished job is expected to throw
            // and end in the catch.
            var listener = _engine.GetEngineListener(jobId);
            // A variable that does not exist in the other job yields an empty string and still
            // counts as success.
            var value = listener.Get(variableName, string.Empty);
            if (!string.IsNullOrEmpty(saveAs))
            {
                _engine.SetVariable(saveAs, value);
            }

            if (!string.IsNullOrEmpty(saveSuccessTo))
            {
                _engine.SetVariable(saveSuccessTo, "true");
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Could not get variable from job {0}", jobId);
            if (reportErrors)
            {
                _engine.Reporting.AddFinding(action, null, null, "Could not get variable from job " + jobId, false, false, false,
                    new[] { e.Message });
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
    }
}
