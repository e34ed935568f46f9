/*
 * Fetches the result details of one activity in a job from that job's engine listener and stores
 * them in a variable through indirection. The full_details flag is passed to the listener along
 * with the activity id. The success variable is set to "true" only after the results are fetched
 * and stored. Any exception goes to HandleError with a localized message about accessing the
 * remote engine.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Internal;

public class GetActivityResultsAction: IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<GetActivityResultsAction> _logger;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "job_id",
        "activity_id",
        "save_to_variable",
        "save_success_to",
        "report_error",
        "save_error_to",
        "full_details",
    };

    public GetActivityResultsAction(
        IWorkflowEngine engine,
        ILogger<GetActivityResultsAction> logger
    )
    {
        _engine = engine;
        _logger = logger;
    }
    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var jobId = parameters.GetParameterResolved("job_id");
        var activityId = parameters.GetParameterResolved("activity_id");
        // Trimmed so that whitespace around the variable name in the workflow is ignored.
        var systemVariable = parameters.GetParameterResolved("save_to_variable").Trim();
        var successVariable = parameters.GetParameterResolved("save_success_to").Trim();
        var reportError = _engine.BoolFromString(
            parameters.GetParameterResolved("report_error", defaultValue: "false")
        );
        var errorVariable = parameters.GetParameterResolved("save_error_to").Trim();
        // full_details defaults to "false" and is forwarded unchanged to GetActivityResultDetails.
        var detailsExtraction = _engine.BoolFromString(parameters.GetParameterResolved("full_details", defaultValue: "false"));
        
        try
        {
            // The listener lookup sits inside the try block, so an unknown job is reported like a
            // failed call.
            var client = _engine.GetEngineListener(jobId);

            var results = client.GetActivityResultDetails(activityId, detailsExtraction);
            // Without a target variable, the results are fetched and discarded, but success is
            // still set.
            if (!string.IsNullOrEmpty(systemVariable))
            {
                _engine.SetVariableWithIndirection(systemVariable, results);
            }
            // Success comes after the results are stored, so a failure while storing leaves it
            // unset by this method.
            if (!string.IsNullOrEmpty(successVariable))
            {
                _engine.SetVariable(successVariable, "true");
            }
        }
        catch (Exception e)
        {
            _engine.HandleError(action, successVariable, 
                errorVariable, reportError, string.Empty,
                _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_error_accessing_workflow_engine", "Accessing remote Workflow Engine failed."), e);
        }
    }

    public string Id { get; } = ActionIds.GetActivityResults.ToString();
    public string Category { get; } = "Internal";
    public string Subject { get; } = "Workflow Engine";
    public string Name { get; } = "Get activity results";
    public string LicenseKey { get; } = "General";
}
