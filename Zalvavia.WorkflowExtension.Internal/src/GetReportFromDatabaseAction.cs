/*
 * Loads a named report from the engine's reporting store, found by job id or by application name
 * and sequence, and writes it to a variable, a file, or both. save_success_to is set to "true"
 * first. A missing report name, or having neither a job id nor an application, reports through
 * HandleError and returns before any lookup. When both identifiers are given, the code only logs
 * that the job id is used and still passes both to GetReportFromDatabase. A null report is turned
 * into an exception so the outer catch reports it.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1.Models;
using Microsoft.Extensions.Logging;
using System.Xml.Serialization;

namespace Zalvavia.Workflow.Extension.Internal;

public class GetReportFromDatabaseAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly ILogger<GetReportFromDatabaseAction> _logger;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "job_id",
        "application_name",
        "application_sequence",
        "report_name",
        "save_report_to_file",
        "save_report_to_var",
        "save_success_to",
        "save_errors_to",
        "report_errors"
    };

    public GetReportFromDatabaseAction(IWorkflowEngine engine, ILogger<GetReportFromDatabaseAction> logger)
    {
        _engine = engine;
        _logger = logger;
    }

    public string Id => ActionIds.GetReportFromDatabase.ToString();
    public string Category => "Internal";
    public string Subject => "Reporting";
    public string Name => "Get Report from Database";
    public string LicenseKey => "General";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var jobId = parameters.GetParameterResolved("job_id");
        var applicationName = parameters.GetParameterResolved("application_name");
        var applicationSequence = parameters.GetParameterResolved("application_sequence");
        var reportName = parameters.GetParameterResolved("report_name");
        var saveReportToFile = parameters.GetParameterResolved("save_report_to_file").Trim();
        var saveReportToVar = parameters.GetParameterResolved("save_report_to_var").Trim();
        var saveSuccessTo = parameters.GetParameterResolved("save_success_to").Trim();
        var saveErrorsTo = parameters.GetParameterResolved("save_errors_to").Trim();
        var reportErrors = _engine.BoolFromString(parameters.GetParameterResolved("report_errors", false, "false"));

        if (!string.IsNullOrEmpty(saveSuccessTo))
        {
            _engine.SetVariable(saveSuccessTo, "true");
        }

        // The report name is checked before the identifiers, so when both are missing only the
        // report name error is raised.
        if (string.IsNullOrEmpty(reportName.Trim()))
        {
            _engine.HandleError(action, saveSuccessTo, saveErrorsTo, reportErrors, string.Empty,
                _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_error_missing_report_name",
                    "Report name must be specfied."), null);
            return;
        }

        if (string.IsNullOrEmpty(jobId.Trim()) && string.IsNullOrEmpty(applicationName.Trim()))
        {
            _engine.HandleError(action, saveSuccessTo, saveErrorsTo, reportErrors, string.Empty,
                _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_error_missing_app_or_jobid",
                    "Job Id, or application must be specified."), null);
            return;
        }

        // This branch only logs; which identifier wins is left to GetReportFromDatabase.
        if (!string.IsNullOrEmpty(jobId.Trim()) && !string.IsNullOrEmpty(applicationName.Trim()))
        {
            _logger.LogInformation("Get result form database: Both JobId and application have been specified. JobId will be used.");
        }

        try
        {
            var report = _engine.Reporting.GetReportFromDatabase(jobId, applicationName, applicationSequence, reportName);

            if (report == null)
            {
                throw new Exception(_engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_error_no_report_found","No report found"));
            }

            // The variable and the file are independent: either, both or neither may be written.
            if (!string.IsNullOrEmpty(saveReportToVar))
            {
                _engine.SetVariableWithIndirection(saveReportToVar, report);
            }

            if (!string.IsNullOrEmpty(saveReportToFile))
            {
                // A file write failure is handled here and not rethrown, so the outer catch does
                // not run for it. The variable, if requested, has already been set by then.
                try
                {
                    File.WriteAllText(saveReportToFile, report.ToString());
                }
                catch (Exception exception)
                {
                    _engine.HandleError(action, saveSuccessTo, saveErrorsTo, reportErrors, string.Empty,
                        _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_error_writing_to_file",
                            "Could not write results to file ") + saveReportToFile, exception);
                }
            }
        }
        catch (Exception exception)
        {
            // The message argument is empty here, which leaves the exception as the only
            // description of the failure.
            _engine.HandleError(action, saveSuccessTo, saveErrorsTo, reportErrors, string.Empty, "", exception);
        }
    }
}
