/*
 * Fetches information about one docuBridge job and writes it as XML to a workflow variable, a
 * file, or both. Execute resolves the shared parameters and the job id, resets the outputs and
 * opens a connection. The job lookup runs only when a result variable or file is given. The job
 * dictionary comes from the connection's job management client and is turned into XML by
 * WorkflowExtensionDocuBridge.ToJobXml, optionally with a slice of the job log. Failures,
 * including a result with no XML root, go through SetError.
 */
using System;
using System.Collections.Generic;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Connector;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.docuBridge;

public class QueryJobAction(IWorkflowEngine engine, IConnectionManager connectionManager, ILogger<QueryJobAction> logger) : IWorkflowExtensionAction
{
    #region Fields

    private readonly IWorkflowEngine _engine = engine;
    private readonly IConnectionManager _connectionManager = connectionManager;
    private readonly ILogger<QueryJobAction> _logger = logger;

    #endregion

    #region Properties

    public IEnumerable<string> Parameters { get; } = new HashSet<string>
    {
        "docubridge_user",
        "docubridge_password",
        "report_error",
        "save_error_to",
        "save_errorcode_to",
        "save_success_to",
        "docubridge_user_mode_connection",
        "progress_text",
        "docubridge_use_new_connection",
        "foundation_url",
        "job_id",
        "save_result_to_variable",
        "save_result_to_file",
        "log_included",
        "log_skip_count",
        "log_take_count"
    };

    public string Id => ActionIds.QueryJob.ToString();
    public string Category => "docuBridge";
    public string Subject => "Other";
    public string Name => "Query Job";
    public string LicenseKey => "General";

    #endregion

    #region Functions

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        WorkflowExtensionDocuBridge.GetDefaultParameters(_engine, parameters, out var user, out var password, out var userModeConnection, out var useNewConnection, out var foundationUrl, out var reportError, out var saveErrorTo, out var saveErrorCodeTo, out var saveSuccessTo, out var progressText);

        var jobId = parameters.GetParameterResolved("job_id");
        var saveResultTo = parameters.GetParameterResolved("save_result_to_variable").Trim();
        var saveResultToFile = parameters.GetParameterResolved("save_result_to_file");
        var logIncluded = _engine.BoolFromString(parameters.GetParameterResolved("log_included", defaultValue: "false"));
        var logSkipCount = parameters.GetParameterResolved("log_skip_count");
        var logTakeCount = parameters.GetParameterResolved("log_take_count");

        WorkflowEngineExtensions.SetVariablesToEmptyString(_engine, saveErrorCodeTo, saveErrorTo);
        if (!string.IsNullOrEmpty(saveSuccessTo))
        {
            _engine.SetVariable(saveSuccessTo, bool.FalseString);
        }

        try
        {
            WorkflowExtensionDocuBridge.SetProgressText(_engine, action, progressText);

            var connection = _connectionManager.GetConnection(user, password, userModeConnection, useNewConnection, foundationUrl);

            // Without a result target nothing is queried, and success stays False even though the
            // connection was opened.
            if (!string.IsNullOrEmpty(saveResultTo) || !string.IsNullOrEmpty(saveResultToFile))
            {
                // Missing or unparsable log paging values fall back to skipping 0 entries and
                // taking 100; parsed values, including negative ones, are passed on unchanged.
                if (!int.TryParse(logSkipCount, out var skipCount))
                {
                    skipCount = 0;
                }

                if (!int.TryParse(logTakeCount, out var takeCount))
                {
                    takeCount = 100;
                }

                // get job information
                var jobDictionary = ((IFoundationConnector)connection).Get<IJobManagementServicesClient>().GetJob(jobId);

                var resultXml = WorkflowExtensionDocuBridge.ToJobXml(connection, _logger, jobId, jobDictionary, logIncluded, skipCount, takeCount);

                // An XML result without a root element is treated as a job that was not found.
                if (resultXml.DocumentElement != null)
                {
                    if (!string.IsNullOrEmpty(saveResultTo))
                    {
                        _engine.SetVariableWithIndirection(saveResultTo, resultXml.OuterXml);
                    }

                    if (!string.IsNullOrEmpty(saveResultToFile))
                    {
                        // If saving the file throws, the variable may already have been written,
                        // and success stays False.
                        resultXml.Save(saveResultToFile);
                    }

                    if (!string.IsNullOrEmpty(saveSuccessTo))
                    {
                        _engine.SetVariable(saveSuccessTo, bool.TrueString);
                    }
                }
                else
                {
                    throw new Exception("i18n_txt_rpt_docubridge_error_not_found");
                }
            }
        }
        catch (Exception e)
        {
            WorkflowExtensionDocuBridge.SetError(_engine, _logger, action, e, "i18n_txt_rpt_docubridge_error_job_info", reportError, saveErrorTo, saveErrorCodeTo);
        }
    }

    #endregion
}
