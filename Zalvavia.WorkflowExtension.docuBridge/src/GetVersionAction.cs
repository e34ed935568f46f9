/*
 * Reads the version of one named component from a docuBridge connection and stores it in a
 * workflow variable. Execute resolves the shared connection parameters through
 * WorkflowExtensionDocuBridge.GetDefaultParameters, clears the error outputs and presets the
 * success variable to False. It then opens a connection through the connection manager and scans
 * the returned version information for the component. Any exception is passed to
 * WorkflowExtensionDocuBridge.SetError with the version-error message key.
 */
using System;
using System.Collections.Generic;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Connector;
using Zalvavia.Workflow.Connector.DataTypes;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.docuBridge;

public class GetVersionAction(IWorkflowEngine engine, IConnectionManager connectionManager, ILogger<GetVersionAction> logger) : IWorkflowExtensionAction
{
    #region Fields

    private readonly IWorkflowEngine _engine = engine;
    private readonly IConnectionManager _connectionManager = connectionManager;
    private readonly ILogger<GetVersionAction> _logger = logger;

    #endregion

    #region Properties

    /// <summary>
    /// Parameters the action accepts. The first ten match the ten values returned by
    /// GetDefaultParameters; only component and save_version_to are specific to this action.
    /// </summary>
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
        "component",
        "save_version_to"
    };

    public string Id => ActionIds.GetVersion.ToString();
    public string Category => "docuBridge";
    public string Subject => "Other";
    public string Name => "Get docuBridge Version";
    public string LicenseKey => "General";

    #endregion

    #region Functions

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        WorkflowExtensionDocuBridge.GetDefaultParameters(_engine, parameters, out var user, out var password, out var userModeConnection, out var useNewConnection, out var foundationUrl, out var reportError, out var saveErrorTo, out var saveErrorCodeTo, out var saveSuccessTo, out var progressText);

        var component = parameters.GetParameterResolved("component", defaultValue: "docuBridge");
        var saveVersionTo = parameters.GetParameterResolved("save_version_to", defaultValue: string.Empty).Trim();

        // The default only applies when the parameter is missing, so a value that resolves to
        // empty is also mapped back to docuBridge here.
        if (string.IsNullOrEmpty(component))
        {
            component = "docuBridge";
        }

        // Outputs are reset before the try block so a failed or non-matching run never keeps
        // values from an earlier run. Success stays False unless a component matches.
        WorkflowEngineExtensions.SetVariablesToEmptyString(_engine, saveErrorTo, saveErrorCodeTo);
        if (!string.IsNullOrEmpty(saveSuccessTo))
        {
            _engine.SetVariable(saveSuccessTo, bool.FalseString);
        }

        try
        {
            WorkflowExtensionDocuBridge.SetProgressText(_engine, action, progressText);

            var connection = _connectionManager.GetConnection(user, password, userModeConnection, useNewConnection, foundationUrl);
            var components = connection.GetVersionInformation();

            foreach (var componentInformation in components)
            {
                // Names are compared case-insensitively, so component 'DOCUBRIDGE' matches an
                // entry named 'docuBridge'. If nothing matches, the loop ends with success still
                // False and no error is raised.
                if (!componentInformation.ComponentName.Equals(component, StringComparison.InvariantCultureIgnoreCase))
                {
                    continue;
                }

                if (!string.IsNullOrEmpty(saveVersionTo))
                {
                    _engine.SetVariable(saveVersionTo, componentInformation.VersionActual);
                }

                // Both branches stop at the first match, so when several entries share the name,
                // only the first one's version is stored.
                if (string.IsNullOrEmpty(saveSuccessTo))
                {
                    break;
                }

                _engine.SetVariable(saveSuccessTo, bool.TrueString);

                break;
            }
        }
        catch (Exception e)
        {
            WorkflowExtensionDocuBridge.SetError(_engine, _logger, action, e, "i18n_txt_rpt_docubridge_error_getting_version", reportError, saveErrorTo, saveErrorCodeTo);
        }
    }

    #endregion
}
