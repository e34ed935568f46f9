using System;
using System.Collections.Generic;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.JobHandling;

/// <summary>
/// Workflow action that lists scheduled jobs as XML into a variable and/or a file.
/// </summary>
public class GetScheduledJobsAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<GetScheduledJobsAction> _logger;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "report_error", // if enabled any error is reported as error message
        "save_success_to", // Workflow parameter to save the result of the action into ("true"/"false")
        "save_details_to_var", // save details of found scheduled jobs into given Workflow parameter
        "save_details_to_file", // save details of found scheduled jobs into given file
        "save_error_to", // Save any errors into given variable
        "include_job_settings"
    };

    /**
     * Constructor
     */
    public GetScheduledJobsAction(IWorkflowEngine engine, ILogger<GetScheduledJobsAction> logger)
    {
        _engine = engine;
        _logger = logger;
    }

    /**
     * Defines the id to be used when choosing this action.
     */
    public string Id => ActionIds.GetScheduledJobs.ToString();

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
    public string Name => "Get Scheduled Jobs";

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
        var reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));
        var saveMessageTo = parameters.GetParameterResolved("save_error_to").Trim();
        var jobSuccessTo = parameters.GetParameterResolved("save_success_to").Trim();
        var listTo = parameters.GetParameterResolved("save_details_to_var").Trim();
        var listAsFile = parameters.GetParameterResolved("save_details_to_file").Trim();
        // When true, the service is asked for each job's settings and they are appended as extra
        // setting elements.
        var includeSettings = _engine.BoolFromString(parameters.GetParameterResolved("include_job_settings", false, "false"));

        // By default save result as false
        if (!string.IsNullOrEmpty(jobSuccessTo))
        {
            _engine.SetVariable(jobSuccessTo, "false");
        }

        // Failures do not write save_success_to again; it stays "false" from the step above and
        // the message goes to save_error_to if given.
        try
        {
            var services = _engine.GetJobManagementServicesClient();
            var scheduled = services.GetScheduledJobs(includeSettings);

            // The root "schedules" element is always created, so with no scheduled jobs the output
            // is an empty schedules element.
            var xmlDocument = new System.Xml.XmlDocument();
            xmlDocument.AppendChild(xmlDocument.Child("schedules"));
            foreach (var scheduledJobResult in scheduled)
            {
                // Elements are only built when some output target is set; otherwise the loop just
                // walks the list and the action still reports success.
                if (!string.IsNullOrEmpty(listAsFile) || !string.IsNullOrEmpty(listTo))
                {
                    var addSchedule = xmlDocument.DocumentElement?.AppendChild(xmlDocument.Child("schedule", "",
                        xmlDocument.Attr("id", scheduledJobResult.Id)));
                    addSchedule?.AppendChild(xmlDocument.Child("setting",
                        scheduledJobResult.CronString, xmlDocument.Attr("name", "CronString")));
                    addSchedule?.AppendChild(xmlDocument.Child("setting",
                        scheduledJobResult.StartTime.ToString(), xmlDocument.Attr("name", "StartTime")));
                    addSchedule?.AppendChild(xmlDocument.Child("setting",
                        scheduledJobResult.NextExecutionTime.ToString(),
                        xmlDocument.Attr("name", "NextExecutionTime")));
                    addSchedule?.AppendChild(xmlDocument.Child("setting",
                        scheduledJobResult.LastExecutionTime.ToString(),
                        xmlDocument.Attr("name", "LastExecutionTime")));
                    addSchedule?.AppendChild(xmlDocument.Child("setting",
                        scheduledJobResult.IsLastExecution.ToString(),
                        xmlDocument.Attr("name", "IsLastExecution")));
                    if (includeSettings)
                    {
                        foreach (var item in scheduledJobResult.Details)
                        {
                            // Detail settings share the element name "setting" with the fixed
                            // entries, so a detail key such as "CronString" gives a second element
                            // of that name.
                            addSchedule?.AppendChild(xmlDocument.Child("setting", item.Value,
                                xmlDocument.Attr("name", item.Key)));
                        }
                    }
                }
            }
            if (!string.IsNullOrEmpty(listTo))
            {
                _engine.SetVariable(listTo, xmlDocument.OuterXml);
            }

            if (!string.IsNullOrEmpty(listAsFile))
            {
                // The file path is used as given; an existing file is overwritten and a write
                // error ends in the catch.
                xmlDocument.Save(listAsFile);
            }
            if (!string.IsNullOrEmpty(jobSuccessTo))
            {
                _engine.SetVariable(jobSuccessTo, "true");
            }
        }
        catch (Exception e)
        {
            _logger.LogError(e, e.Message);
            if (reportError)
            {
                _engine.Reporting.AddFinding(action, null, null, "Could not search for schedule records", false,
                    false, false, new[] { e.Message });
            }

            if (!string.IsNullOrEmpty(saveMessageTo))
            {
                _engine.SetVariable(saveMessageTo, e.Message);
            }
        }
    }
}
