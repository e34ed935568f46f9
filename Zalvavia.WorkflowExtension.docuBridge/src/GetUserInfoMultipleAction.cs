/*
 * Fetches user records that match a name and stores the connector's string result in a workflow
 * variable. Execute reads the shared connection and error parameters, clears the error variables
 * and sets success to False. It then connects and calls GetUsers with the field "name". Any
 * exception goes to SetError with the same user-info message key as the single-user action.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using System.Collections.Generic;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Connector;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.docuBridge;
public class GetUserInfoMultipleAction : IWorkflowExtensionAction
{
	private readonly IWorkflowEngine _engine;
	private readonly IConnectionManager _connectionManager;
	private readonly ILogger<GetUserInfoMultipleAction> _logger;

	public IEnumerable<string> Parameters { get; } = new HashSet<string>() { "docubridge_user", "docubridge_password", "report_error", "save_error_to", "save_errorcode_to", "save_success_to", "docubridge_user_mode_connection", "progress_text", "docubridge_use_new_connection", "foundation_url", "save_result_to", "user_name" };
	public GetUserInfoMultipleAction(IWorkflowEngine engine, IConnectionManager connectionManager, ILogger<GetUserInfoMultipleAction> logger)
	{
		_engine = engine;
		_connectionManager = connectionManager;
		_logger = logger;
	}

	public string Id => $"{ActionIds.GetUserInfoMultiple}";
	public string Category => "Foundation";
	public string Subject => "User Management";
	public string Name => "Get user info, multiple";
	public string LicenseKey => "General";
	public void Execute(IWorkflowAction action, IActionParameters parameters)
	{
		WorkflowExtensionDocuBridge.GetDefaultParameters(_engine, parameters, out string username, out string password, out bool userModeConnection, out bool useNewConnection, out string foundationUrl, out bool reportError, out string saveErrorTo, out string saveErrorCodeTo, out string saveSuccessTo, out string progressText);

		string saveResult = parameters.GetParameterResolved("save_result_to", false, string.Empty).Trim();

		// No emptiness check follows in this action, so an empty or untrimmed name is passed to
		// GetUsers as it was read.
		string user = parameters.GetParameterResolved("user_name", false, string.Empty);

		_engine.SetVariablesToEmptyString(saveErrorTo, saveErrorCodeTo);

		if (!string.IsNullOrEmpty(saveSuccessTo))
			_engine.SetVariable(saveSuccessTo, bool.FalseString);

		try
		{
			// With no input check before it, the progress text is set on every run, before the
			// connection is opened.
			WorkflowExtensionDocuBridge.SetProgressText(_engine, action, progressText);

			IDocuBridge connection = _connectionManager.GetConnection(username, password, userModeConnection, useNewConnection, foundationUrl, true);
			// The same call as in GetUserByEmailAction, but with the field "name" instead of
			// "email". The result string is stored unchanged.
			string saveData = connection.GetUsers(user, "name");

			if (!string.IsNullOrEmpty(saveResult))
				_engine.SetVariableWithIndirection(saveResult, saveData);
			// True means that both GetConnection and GetUsers returned without throwing.
			if (!string.IsNullOrEmpty(saveSuccessTo))
				_engine.SetVariable(saveSuccessTo, bool.TrueString);
		}
		catch (System.Exception ex)
		{
			WorkflowExtensionDocuBridge.SetError(_engine, _logger, action, ex, "i18n_txt_rpt_docubridge_error_getting_user_info", reportError, saveErrorTo, saveErrorCodeTo);
		}
	}
}
