/*
 * Removes the stored report context for a job through the engine's job management services client.
 * The success variable is set before the call. Any exception from getting the client or from the
 * delete goes to HandleError with a localized message that contains the job id.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Internal;

public class DeleteReportContextFromDatabaseAction: IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<DeleteReportContextFromDatabaseAction> _logger;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "job_id",

        "save_success_to",
        "save_error_to",
        "report_error"
    };

    public DeleteReportContextFromDatabaseAction(
        IWorkflowEngine engine,
        ILogger<DeleteReportContextFromDatabaseAction> logger
    )
    {
        _engine = engine;
        _logger = logger;
    }
    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var jobId = parameters.GetParameterResolved("job_id");
        var successVariable = parameters.GetParameterResolved("save_success_to");
        var errorVariable = parameters.GetParameterResolved("save_error_to");
        // bool.FalseString is "False", and it goes through the same BoolFromString used elsewhere
        // with lowercase "false".
        var reportError = _engine.BoolFromString(
            parameters.GetParameterResolved("report_error", defaultValue: bool.FalseString)
        );

        if (!string.IsNullOrEmpty(successVariable))
        {
            // Written as bool.TrueString ("True"), whereas the sibling actions write lowercase
            // "true". It is set before the delete runs.
            _engine.SetVariable(successVariable, bool.TrueString);
        }

        try
        {
            var client = _engine.GetJobManagementServicesClient();
            
            client.DeleteReportContextFromDatabase(jobId);
        }
        catch (Exception ex)
        {
            // The {0} placeholder in the message is filled with jobId. For example, job "42"
            // produces "Could not delete report context for job with ID '42'.".
            _engine.HandleError(
                action, successVariable, 
                errorVariable, reportError, string.Empty,
                _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_error_deleting_report_context","Could not delete report context for job with ID '{0}'.", jobId), ex
            );
        }
    }

    public string Id { get; } = ActionIds.DeleteReportContextFromDatabase.ToString();
    public string Category { get; } = "Internal";
    public string Subject { get; } = "Reporting";
    public string Name { get; } = "Delete Report Context from Database";
    public string LicenseKey { get; } = "General";
}
