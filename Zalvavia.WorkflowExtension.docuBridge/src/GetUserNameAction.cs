/*
 * Turns a numeric docuBridge user id into the user name and stores it in a workflow variable.
 * Execute reads the shared parameters, clears the error variables, sets success to False, and
 * requires an id that parses as an int before it connects. A null name from the connector is
 * treated as not found: the result variable is emptied and SetError is called directly. Exceptions
 * reach SetError through the catch instead, and both paths use the same message key.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using System.Collections.Generic;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Connector;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.docuBridge;
public class GetUserNameAction : IWorkflowExtensionAction
{
	private readonly IWorkflowEngine _engine;
	private readonly IConnectionManager _connectionManager;
	private readonly ILogger<GetUserNameAction> _logger;

	public IEnumerable<string> Parameters { get; } = new HashSet<string>() { "docubridge_user", "docubridge_password", "report_error", "save_error_to", "save_errorcode_to", "save_success_to", "docubridge_user_mode_connection", "progress_text", "docubridge_use_new_connection", "foundation_url", "save_to_var", "user_id" };


	public GetUserNameAction(IWorkflowEngine engine, IConnectionManager connectionManager, ILogger<GetUserNameAction> logger)
	{
		_engine = engine;
		_connectionManager = connectionManager;
		_logger = logger;
	}


	public string Id => $"{ActionIds.GetUserName}";
	public string Category => "Foundation";
	public string Subject => "User Management";
	public string Name => "Get user name";
	public string LicenseKey => "General";
	public void Execute(IWorkflowAction action, IActionParameters parameters)
	{
		WorkflowExtensionDocuBridge.GetDefaultParameters(_engine, parameters, out string username, out string password, out bool userModeConnection, out bool useNewConnection, out string foundationUrl, out bool reportError, out string saveErrorTo, out string saveErrorCodeTo, out string saveSuccessTo, out string progressText);

		string userID = parameters.GetParameterResolved("user_id", false, string.Empty);
		string saveResult = parameters.GetParameterResolved("save_to_var", false, string.Empty).Trim();

		_engine.SetVariablesToEmptyString(saveErrorTo, saveErrorCodeTo);

		if (!string.IsNullOrEmpty(saveSuccessTo))
			_engine.SetVariable(saveSuccessTo, bool.FalseString);

		try
		{
			// Only whether the parse succeeds matters: "42" or "-7" pass, while "abc" or "4.2"
			// throw. The id is still passed to GetUserName as the original string.
			if (string.IsNullOrEmpty(userID) || !int.TryParse(userID, out int theID))
				throw new System.Exception("i18n_txt_rpt_docubridge_error_missing_or_invalid_userid");

			WorkflowExtensionDocuBridge.SetProgressText(_engine, action, progressText);

			IDocuBridge connection = _connectionManager.GetConnection(username, password, userModeConnection, useNewConnection, foundationUrl, true);
			string name = connection.GetUserName(userID);

			// A null name does not throw, so it needs its own branch to report the failure.
			if (name != null)
			{
				if (!string.IsNullOrEmpty(saveResult))
					_engine.SetVariable(saveResult, name);
				if (!string.IsNullOrEmpty(saveSuccessTo))
					_engine.SetVariable(saveSuccessTo, bool.TrueString);
			}
			else
			{
				// The result variable is set to empty so that an earlier value is not taken for
				// this user's name.
				if (!string.IsNullOrEmpty(saveResult))
					_engine.SetVariable(saveResult, "");
				if (!string.IsNullOrEmpty(saveSuccessTo))
					_engine.SetVariable(saveSuccessTo, bool.FalseString);

				// Called here instead of throwing. The exception is created only to carry the
				// "User not found" text into SetError, so the catch below does not run for this
				// case.
				WorkflowExtensionDocuBridge.SetError(_engine, _logger, action, new System.Exception("User not found"), "i18n_txt_rpt_docubridge_error_getting_user_name", reportError, saveErrorTo, saveErrorCodeTo);
			}
		}
		catch (System.Exception ex)
		{
			WorkflowExtensionDocuBridge.SetError(_engine, _logger, action, ex, "i18n_txt_rpt_docubridge_error_getting_user_name", reportError, saveErrorTo, saveErrorCodeTo);
		}
	}
}
