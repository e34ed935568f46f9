using System;
using System.Collections.Generic;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.JobHandling;

/// <summary>
/// Workflow action that copies one setting of a job into a workflow variable, falling back to the
/// running job when no job_id is given.
/// </summary>
public class GetJobSettingAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<GetJobSettingAction> _logger;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "job_id", // id of the job to get the setting from (only possible if job has been ran before by the current workflow and yet not been deleted)
        "key", // job key which is to be retrieved
        "save_to", // variable to store job result value in
        "report_finding", // set to true to create a finding containing information about any (possible) error(s)
        "save_success_to" // Workflow parameter to save the result of the job into ("true"/"false")
    };

    /**
     * Constructor
     */
    public GetJobSettingAction(IWorkflowEngine engine, ILogger<GetJobSettingAction> logger)
    {
        _engine = engine;
        _logger = logger;
    }

    /**
     * Defines the id to be used when choosing this action.
     */
    public string Id => ActionIds.GetJobSetting.ToString();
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
    public string Name => "Get Job Setting";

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
        var key = parameters.GetParameterResolved("key");
        var saveTo = parameters.GetParameterResolved("save_to").Trim();
        var reportFinding = _engine.BoolFromString(parameters.GetParameterResolved("report_finding", false, "false"));
        var saveSuccessTo = parameters.GetParameterResolved("save_success_to").Trim();
        var currentJobId = _engine.GetVariable("r_job_id", "");
        
        // Without an explicit job_id the current job id from "r_job_id" is used, so the action
        // fails here only if both are empty or the key is missing.
        if((string.IsNullOrEmpty(jobId) && string.IsNullOrEmpty(currentJobId)) || string.IsNullOrEmpty(key))
        {
            _logger.LogError("Job id and/or key not available.");
            if (reportFinding)
            {
                _engine.Reporting.AddFinding(action, null, null, "Could not get job setting!", false, false, false,
                    new[] { "Job Id and/or key not provided." });
            }
            // save_success_to is written "false" on every failure path so a workflow can branch on
            // it; nothing is written to save_to in that case.
            if (!string.IsNullOrEmpty(saveSuccessTo))
            {
                _engine.SetVariable(saveSuccessTo, "false");
            }

            return;
        }

        try
        {
            var service = _engine.GetJobManagementServicesClient();
            // The fallback is applied inside the try so a failing client call for the current job
            // still ends in the catch below.
            if (string.IsNullOrEmpty(jobId))
            {
                jobId = currentJobId;
            }
            var settings = service.GetJob(jobId);
            // A missing key is not an exception; it is reported as a failure and every setting the
            // job does have is logged to help find the right key.
            if (settings.ContainsKey(key))
            {
                if (!string.IsNullOrEmpty(saveTo))
                {
                    _engine.SetVariable(saveTo, settings[key]);
                }

                if (!string.IsNullOrEmpty(saveSuccessTo))
                {
                    _engine.SetVariable(saveSuccessTo, "true");
                }
            }
            else
            {
                _logger.LogError("Key not found:{0}", key);
                foreach (var setting in settings)
                {
                    _logger.LogInformation("{0}:{1}", setting.Key, setting.Value);
                }

                if (reportFinding)
                {
                    _engine.Reporting.AddFinding(action, null, null, "Could not get job setting from job " + jobId, false,
                        false, false, new[] { "Key not found." });
                }

                if (!string.IsNullOrEmpty(saveSuccessTo))
                {
                    _engine.SetVariable(saveSuccessTo, "false");
                }
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, "Could not get job setting for job {0}", jobId);
            if (reportFinding)
            {
                _engine.Reporting.AddFinding(action, null, null, "Could not get setting from job " + jobId, false,
                    false, false, new[] { e.Message });
            }

            if (!string.IsNullOrEmpty(saveSuccessTo))
            {
                _engine.SetVariable(saveSuccessTo, "false");
            }
        }
    }
}
