/*
 * Starts a docuBridge publishing job for an application in a pool, folder and format, and can wait
 * for it to finish. Execute resolves the shared parameters, clears the error outputs and presets
 * success to False. It then builds a PublishingFormat whose parameter dictionary is filled from
 * the action's own parameters, and calls Publish on the connection. Any exception, including a
 * null job id, is reported through WorkflowExtensionDocuBridge.SetError with the publish message
 * key.
 */
using System;
using System.Collections.Generic;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Connector;
using Zalvavia.Workflow.Connector.DataTypes;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.docuBridge;

public class PublishAction(IWorkflowEngine engine, IConnectionManager connectionManager, ILogger<PublishAction> logger) : IWorkflowExtensionAction
{
    #region Fields

    private readonly IWorkflowEngine _engine = engine;
    private readonly IConnectionManager _connectionManager = connectionManager;
    private readonly ILogger<PublishAction> _logger = logger;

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
        "pool_type",
        "pool_name",
        "application_name",
        "folder_id",
        "format",
        "save_docubridge_jobid_to",
        "job_query_millisecs",
        "use_async_mode",
        "named_param_validate",
        "named_param_links"
    };

    public string Id => ActionIds.Publish.ToString();
    public string Category => "docuBridge";
    public string Subject => "Publish";
    public string Name => "Publish";
    public string LicenseKey => "General";

    #endregion

    #region Functions

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        WorkflowExtensionDocuBridge.GetDefaultParameters(_engine, parameters, out var user, out var password, out var userModeConnection, out var useNewConnection, out var foundationUrl, out var reportError, out var saveErrorTo, out var saveErrorCodeTo, out var saveSuccessTo, out var progressText);

        var poolName = parameters.GetParameterResolved("pool_name");
        var applicationName = parameters.GetParameterResolved("application_name");
        var folderId = parameters.GetParameterResolved("folder_id");
        var format = parameters.GetParameterResolved("format");
        var jobIdVar = parameters.GetParameterResolved("save_docubridge_jobid_to").Trim();
        var asyncMode = _engine.BoolFromString(parameters.GetParameterResolved("use_async_mode", defaultValue: "false"));

        // Same interval rule as in ImportAction: an unparsable value gives 5000 ms, and anything
        // under 1000 becomes 1000.
        if (!int.TryParse(parameters.GetParameterResolved("job_query_millisecs", defaultValue: "1000"), out var jobQueryMilliseconds))
        {
            jobQueryMilliseconds = 5000;
        }

        if (jobQueryMilliseconds < 1000)
        {
            jobQueryMilliseconds = 1000;
        }

        WorkflowEngineExtensions.SetVariablesToEmptyString(_engine, saveErrorTo, saveErrorCodeTo);
        if (!string.IsNullOrEmpty(saveSuccessTo))
        {
            _engine.SetVariable(saveSuccessTo, bool.FalseString);
        }

        try
        {
            WorkflowExtensionDocuBridge.SetProgressText(_engine, action, progressText);

            var connection = _connectionManager.GetConnection(user, password, userModeConnection, useNewConnection, foundationUrl);

            var formatObj = new PublishingFormat { FormatName = format };
            var namedParamObj = new Dictionary<string, string>();
            // Every parameter name feeds the format's dictionary. Names starting with named_param_
            // add a key and value split at the first '=', so 'links=a=b' gives key 'links' and
            // value 'a=b'; values without '=' are dropped. Any other name is added with its
            // resolved value. Dictionary.Add throws on a repeated key, which ends the action
            // through SetError.
            foreach (var name in parameters.Names)
            {
                var value = parameters.GetParameterResolved(name);
                if (name.StartsWith("named_param_"))
                {
                    if (value.Contains('='))
                    {
                        var nameValue = value.Split('=', 2);
                        namedParamObj.Add(nameValue[0], nameValue[1]);
                    }
                }
                else
                {
                    namedParamObj.Add(name, value);
                }
            }

            formatObj.Parameters = namedParamObj;

            // A null job id is turned into the starting-job error below.
            var jobId = connection.Publish(poolName, applicationName, folderId, null, null, formatObj);
            if (jobId == null)
            {
                throw new Exception("i18n_txt_rpt_docubridge_error_starting_publishing_job");
            }

            // Unlike ImportAction, the job id is stored before waiting, so it is already set even
            // if the wait throws.
            if (!string.IsNullOrEmpty(jobIdVar))
            {
                _engine.SetVariable(jobIdVar, jobId);
            }

            if (!asyncMode)
            {
                WorkflowExtensionDocuBridge.WaitForJobCompletion(_engine, action, connection, _logger, jobId, progressText, jobQueryMilliseconds);
            }

            // Success is set after the wait, or right away in async mode, where it only reflects
            // that the job was started.
            if (!string.IsNullOrEmpty(saveSuccessTo))
            {
                _engine.SetVariable(saveSuccessTo, bool.TrueString);
            }
        }
        catch (Exception e)
        {
            WorkflowExtensionDocuBridge.SetError(_engine, _logger, action, e, "i18n_txt_rpt_docubridge_error_in_publish", reportError, saveErrorTo, saveErrorCodeTo);
        }
    }

    #endregion
}
