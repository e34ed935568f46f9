/*
 * Fetches UI settings for a user given by id, by name, or by both, and stores the result in a
 * workflow variable. Unlike the other user actions, it checks neither input and passes false as
 * the last GetConnection argument. The connection is cast to IFoundationConnector for the call. A
 * connection without that interface raises InvalidCastException, which the catch sends to SetError
 * like any other failure.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using System.Collections.Generic;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Connector;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.docuBridge;
public class GetUserUiSettingsAction : IWorkflowExtensionAction
{
	private readonly IWorkflowEngine _engine;
	private readonly IConnectionManager _connectionManager;
	private readonly ILogger<GetUserUiSettingsAction> _logger;

	public IEnumerable<string> Parameters { get; } = new HashSet<string>() { "docubridge_user", "docubridge_password", "report_error", "save_error_to", "save_errorcode_to", "save_success_to", "docubridge_user_mode_connection", "progress_text", "docubridge_use_new_connection", "foundation_url", "save_result_to", "user_name", "user_id" };


	public GetUserUiSettingsAction(IWorkflowEngine engine, IConnectionManager connectionManager, ILogger<GetUserUiSettingsAction> logger)
	{
		_engine = engine;
		_connectionManager = connectionManager;
		_logger = logger;
	}

	public string Id => $"{ActionIds.GetUserUiSettings}";
	public string Category => "Foundation";
	public string Subject => "User Management";
	public string Name => "Get User UI Settings";
	public string LicenseKey => "General";
	public void Execute(IWorkflowAction action, IActionParameters parameters)
	{
		WorkflowExtensionDocuBridge.GetDefaultParameters(_engine, parameters, out string username, out string password, out bool userModeConnection, out bool useNewConnection, out string foundationUrl, out bool reportError, out string saveErrorTo, out string saveErrorCodeTo, out string saveSuccessTo, out string progressText);

		// Both values are read without checks or trimming and are handed to GetUserUiSettings
		// together.
		string userID = parameters.GetParameterResolved("user_id", false, string.Empty);
		string userName = parameters.GetParameterResolved("user_name", false, string.Empty);
		string saveResult = parameters.GetParameterResolved("save_result_to", false, string.Empty).Trim();

		_engine.SetVariablesToEmptyString(saveErrorTo, saveErrorCodeTo);

		if (!string.IsNullOrEmpty(saveSuccessTo))
			_engine.SetVariable(saveSuccessTo, bool.FalseString);

		try
		{
			WorkflowExtensionDocuBridge.SetProgressText(_engine, action, progressText);

			IDocuBridge connection = _connectionManager.GetConnection(username, password, userModeConnection, useNewConnection, foundationUrl, false);
			// The settings are requested only when a target variable is named. Otherwise only the
			// connection is opened, and success is still reported.
			if (!string.IsNullOrEmpty(saveResult))
				_engine.SetVariableWithIndirection(saveResult, ((IFoundationConnector)connection).GetUserUiSettings(userID, userName));

			// Uses the bool overload of SetVariable, where the other actions pass bool.TrueString.
			if (!string.IsNullOrEmpty(saveSuccessTo))
				_engine.SetVariable(saveSuccessTo, true);
		}
		catch (System.Exception ex)
		{
			WorkflowExtensionDocuBridge.SetError(_engine, _logger, action, ex, "i18n_txt_rpt_foundation_error_getting_user_ui_settings", reportError, saveErrorTo, saveErrorCodeTo);
		}
	}
}
