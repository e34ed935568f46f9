using System;
using System.Collections.Generic;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.JobHandling;

/// <summary>
/// Workflow action that removes a job or a scheduled job, acting as a given user or as the user of
/// the running workflow.
/// </summary>
public class RemoveJobAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "job_id", // id of the job to remove (leave empty if removing currently running job (i.e., current workflow)
        "user_id", // user to remove job, if not provided action will be executed at least in the context of the user who submitted the current workflow
        "user_name", // user name to override provided user_id (this param has priority and overrides config option)
        "report_finding", // set to true to create a finding containing information about any (possible) error(s)
        "save_success_to",    // Workflow parameter to save the result of the job into ("true"/"false")
        "job_is_scheduled", // set this value to true if scheduled job should be removed
        "save_error_to" // Workflow parameter to store error information into
    };

    /**
     * Constructor
     */
    public RemoveJobAction(IWorkflowEngine engine)
    {
        _engine = engine;
    }

    /**
     * Defines the id to be used when choosing this action.
     */
    public string Id => ActionIds.RemoveJob.ToString();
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
    public string Name => "Remove Job";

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
        var userId = parameters.GetParameterResolved("user_id");
        var userName = parameters.GetParameterResolved("user_name");
        var reportErrors = _engine.BoolFromString(parameters.GetParameterResolved("report_finding", false, "false"));
        var saveSuccessTo = parameters.GetParameterResolved("save_success_to").Trim();
        var errorVariable = parameters.GetParameterResolved("save_error_to", false, string.Empty);
        var isScheduled = _engine.BoolFromString(parameters.GetParameterResolved("job_is_scheduled", false, "false"));
        var currentJobId = _engine.GetVariable("r_job_id", "");
        
        // user_name and user_id each fall back on their own to the running workflow's
        // "r_user_name" and "r_user_id", so an explicit name can pair with the default id.
        if (string.IsNullOrEmpty(userName))
        {
            userName = _engine.GetVariable("r_user_name", "");
        }

        if (string.IsNullOrEmpty(userId))
        {
            userId = _engine.GetVariable("r_user_id", "");
        }

        // A user id that is not an integer, including an empty one, is passed as null rather than
        // failing the action.
        int? parsedUserId = int.TryParse(userId, out var uId) ? uId : null;
        // The client is created outside any try, so an exception while creating it is not turned
        // into a workflow error.
        var service = _engine.GetJobManagementServicesClient(parsedUserId, userName);
        if (isScheduled)
        {
            // no support for a removing "current" scheduled job as id scheme just integrates the parent job id and the
            // cron string
            if (string.IsNullOrEmpty(jobId))
            {
                _engine.HandleError(action, saveSuccessTo, errorVariable, reportErrors, string.Empty,
                    "A job_id has to be specified to delete a scheduled job");
                return;
            }
            try
            {
                service.RemoveScheduledJob(jobId);
                if (!string.IsNullOrEmpty(saveSuccessTo))
                    _engine.SetVariable(saveSuccessTo, true);
            }
            catch (Exception e)
            {
                _engine.HandleError(action, saveSuccessTo, errorVariable, reportErrors, string.Empty,
                    "Could not remove scheduled job " + jobId, e);
            }
        }
        else
        {
            try
            {
                if (string.IsNullOrEmpty(jobId))
                {
                    // Leaving job_id empty removes the job this workflow is running in, taken from
                    // "r_job_id".
                    jobId = currentJobId;
                }

                service.RemoveJob(jobId);
                if (!string.IsNullOrEmpty(saveSuccessTo))
                    _engine.SetVariable(saveSuccessTo, "true");
            }
            catch (Exception e)
            {
                // HandleError receives save_success_to, save_error_to and report_finding so it can
                // set the failure outputs and add a finding.
                _engine.HandleError(action, saveSuccessTo, errorVariable, reportErrors, string.Empty,
                    "Could not remove job " + jobId, e);
            }
        }
    }
}
