using System;
using System.Collections.Generic;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.JobHandling;

/// <summary>
/// Workflow action that returns result counts either from another job or from the running job
/// itself.
/// </summary>
public class GetResultsOnTheFlyAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<GetResultsOnTheFlyAction> _logger;

    
    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "job_id", // id of the job to get the results from (only possible if job has been ran before by the current workflow and yet not been deleted)
        "save_result_to", // variable to store result information in            
        "report_errors", // set to true if any erros should be added as findings
        "save_success_to"// Workflow parameter to save the result of the action into ("true"/"false")
    };

    /**
     * Constructor
     */
    public GetResultsOnTheFlyAction(IWorkflowEngine engine, ILogger<GetResultsOnTheFlyAction> logger)
    {
        _engine = engine;
        _logger = logger;
    }

    /**
     * Defines the id to be used when choosing this action.
     */
    public string Id => ActionIds.GetResultsOnTheFly.ToString();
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
    public string Name => "Get Job Results (on the fly)";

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
        var saveTo = parameters.GetParameterResolved("save_result_to").Trim();
        var reportErrors = _engine.BoolFromString(parameters.GetParameterResolved("report_errors", false, "false"));
        var saveSuccessTo = parameters.GetParameterResolved("save_success_to");

        // Success is set to "false" up front and only flipped to "true" after results are stored,
        // so an exception leaves it "false".
        if(!string.IsNullOrEmpty(saveSuccessTo))
            _engine.SetVariable(saveSuccessTo, "false");

        // An empty job_id or one equal to the current job id takes the local branch below, since
        // the running job's results are read from the engine directly.
        if (!string.IsNullOrEmpty(jobId) && !jobId.Equals(_engine.GetVariable<string>("r_job_id", "")))
        {
            try
            {
                var service = _engine.GetJobManagementServicesClient();
                var results = service.GetJobResults(jobId);
                // Only the text before the first "|" is kept; if results has no "|", IndexOf
                // returns -1 and Substring throws, which ends in the catch.
                if (!string.IsNullOrEmpty(saveTo))
                    _engine.SetVariable(saveTo,
                        results?.Substring(0, results.IndexOf("|", StringComparison.Ordinal)));
                if (!string.IsNullOrEmpty(saveSuccessTo))
                    _engine.SetVariable(saveSuccessTo, "true");
            }
            catch (Exception e)
            {
                if (reportErrors)
                {
                    _engine.Reporting.AddFinding(action, null, null, "Could not get job results", false, false,
                        false, new[] { e.Message });
                }
                _logger.LogError(e, "Could not get job results.");
                // On failure save_result_to is cleared so a stale value from an earlier run is not
                // taken as a result.
                if (!string.IsNullOrEmpty(saveTo))
                {
                    _engine.SetVariable(saveTo, "");
                }
            }
        }
        else
        {
            try
            {
                // Results are evaluated first so the group counts read below reflect the findings
                // reported so far.
                _engine.Reporting.EvaluateResults();
                var results = new Dictionary<int, int>();
                var severityGroups = _engine.Profile.GetRootGroups();
                foreach (var group in severityGroups)
                {
                    var sev = _engine.Reporting.GetGroupResults(group.Guid);
                    foreach (var severity in sev)
                    {
                        // Counts for the same severity level from different root groups are
                        // summed, e.g. level 2 with 3 in one group and 4 in another gives 7.
                        if (!results.ContainsKey(severity.Level))
                        {
                            results.Add(severity.Level, 0);
                        }

                        results[severity.Level] += severity.Counter;
                    }
                }

                var resultString = "";
                foreach (var result in results)
                {
                    // Builds "Name:count;" per level, e.g. "Error:7;Warning:1;"; an unknown level
                    // yields an empty name before the colon.
                    resultString = resultString + _engine.Profile?.GetSeverity(result.Key)?.Name + ":" +
                                   result.Value + ";";
                }

                if (!string.IsNullOrEmpty(saveTo))
                {
                    _engine.SetVariable(saveTo, resultString);
                }

                if (!string.IsNullOrEmpty(saveSuccessTo))
                    _engine.SetVariable(saveSuccessTo, "true");
            }
            catch (Exception e)
            {
                if (reportErrors)
                {
                    _engine.Reporting.AddFinding(action, null, null, "Could not get job results", false, false,
                        false, new[] { e.Message });
                }
                _logger.LogError(e, "Could not get job results.");
                if (!string.IsNullOrEmpty(saveTo))
                {
                    _engine.SetVariable(saveTo, "");
                }
            }
        }
    }
}
