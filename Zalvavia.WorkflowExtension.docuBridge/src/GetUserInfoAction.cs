/*
 * Fetches the full record of one docuBridge user and stores the connector's string result in a
 * workflow variable. Execute reads the shared connection and error parameters, clears the error
 * variables, sets success to False and rejects an empty user name. It then connects and calls
 * GetUser. A failure at any step reaches SetError with the user-info message key, the same key
 * that GetUserByEmailAction and GetUserInfoMultipleAction use.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using System.Collections.Generic;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Connector;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.docuBridge;
public class GetUserInfoAction : IWorkflowExtensionAction
{
	private readonly IWorkflowEngine _engine;
	private readonly IConnectionManager _connectionManager;
	private readonly ILogger<GetUserInfoAction> _logger;

	public IEnumerable<string> Parameters { get; } = new HashSet<string>() { "docubridge_user", "docubridge_password", "report_error", "save_error_to", "save_errorcode_to", "save_success_to", "docubridge_user_mode_connection", "progress_text", "docubridge_use_new_connection", "foundation_url", "save_result_to", "user_name" };
	public GetUserInfoAction(IWorkflowEngine engine, IConnectionManager connectionManager, ILogger<GetUserInfoAction> logger)
	{
		_engine = engine;
		_connectionManager = connectionManager;
		_logger = logger;
	}

	public string Id => $"{ActionIds.GetUserInfo}";
	public string Category => "Foundation";
	public string Subject => "User Management";
	public string Name => "Get user info";
	public string LicenseKey => "General";
	public void Execute(IWorkflowAction action, IActionParameters parameters)
	{
		WorkflowExtensionDocuBridge.GetDefaultParameters(_engine, parameters, out string username, out string password, out bool userModeConnection, out bool useNewConnection, out string foundationUrl, out bool reportError, out string saveErrorTo, out string saveErrorCodeTo, out string saveSuccessTo, out string progressText);

		string saveResult = parameters.GetParameterResolved("save_result_to", false, string.Empty).Trim();
		// Not trimmed, so the check below rejects only an empty string.
		string user = parameters.GetParameterResolved("user_name", false, string.Empty);

		_engine.SetVariablesToEmptyString(saveErrorTo, saveErrorCodeTo);

		if (!string.IsNullOrEmpty(saveSuccessTo))
			_engine.SetVariable(saveSuccessTo, bool.FalseString);

		try
		{
			if (string.IsNullOrEmpty(user))
				throw new System.Exception("i18n_txt_rpt_docubridge_error_missing_username");

			WorkflowExtensionDocuBridge.SetProgressText(_engine, action, progressText);

			IDocuBridge connection = _connectionManager.GetConnection(username, password, userModeConnection, useNewConnection, foundationUrl, true);
			// GetUser takes only the name, unlike GetUsers in the multiple variant, which also
			// takes a field name.
			string saveData = connection.GetUser(user);

			// Stored through SetVariableWithIndirection, as in the other actions that store
			// connector strings, while the single-field actions use SetVariable.
			if (!string.IsNullOrEmpty(saveResult))
				_engine.SetVariableWithIndirection(saveResult, saveData);
			// Reached only after the lookup returned, so True means GetUser did not throw.
			if (!string.IsNullOrEmpty(saveSuccessTo))
				_engine.SetVariable(saveSuccessTo, bool.TrueString);
		}
		catch (System.Exception ex)
		{
			WorkflowExtensionDocuBridge.SetError(_engine, _logger, action, ex, "i18n_txt_rpt_docubridge_error_getting_user_info", reportError, saveErrorTo, saveErrorCodeTo);
		}
	}
}
