/*
 * Asks the engine listener for a given job to create a report snapshot, passing the is_abort flag
 * through. The success variable is written only after the snapshot call returns. Any exception,
 * whether from finding the listener or from the snapshot call, goes to HandleError with a
 * localized message about accessing the remote engine, together with the exception itself.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Internal;

public class CreateReportSnapshotAction: IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<CreateReportSnapshotAction> _logger;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "job_id",
        "is_abort",
        "save_success_to",
        "report_error",
        "save_error_to",
    };

    public CreateReportSnapshotAction(
        IWorkflowEngine engine,
        ILogger<CreateReportSnapshotAction> logger
    )
    {
        _engine = engine;
        _logger = logger;
    }
    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var jobId = parameters.GetParameterResolved("job_id");
        var isAbort = _engine.BoolFromString(parameters.GetParameterResolved("is_abort"));
        // Variable names are trimmed so that surrounding whitespace in the workflow does not
        // become part of the name.
        var successVariable = parameters.GetParameterResolved("save_success_to").Trim();
        var reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", defaultValue: "false"));
        var errorVariable = parameters.GetParameterResolved("save_error_to").Trim();
        
        try
        {
            // The listener is looked up inside the try block, so a failed lookup for an unknown
            // job is reported like a failed snapshot.
            var client = _engine.GetEngineListener(jobId);

            client.CreateReportSnapshot(isAbort);
            // Success is stored as the string "true", not as a bool. Because it is set only after
            // CreateReportSnapshot returns, a failing call leaves it unset by this method.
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

    public string Id { get; } = ActionIds.CreateReportSnapshot.ToString();
    public string Category { get; } = "Internal";
    public string Subject { get; } = "Workflow Engine";
    public string Name { get; } = "Create report snapshot";
    public string LicenseKey { get; } = "General";
}
