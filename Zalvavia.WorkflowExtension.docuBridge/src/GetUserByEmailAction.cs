/*
 * Looks up docuBridge users by email address and stores the connector's answer string in a
 * workflow variable. Execute reads the shared connection and error parameters, clears the error
 * variables and sets the success flag to False. It then requires a non-empty email before it
 * connects. A blank email throws an exception whose text is a message key, so it goes through the
 * same SetError path as connection or lookup failures.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using System.Collections.Generic;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Connector;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.docuBridge;
public class GetUserByEmailAction : IWorkflowExtensionAction
{
	private readonly IWorkflowEngine _engine;
	private readonly IConnectionManager _connectionManager;
	private readonly ILogger<GetUserByEmailAction> _logger;

	public IEnumerable<string> Parameters { get; } = new HashSet<string>() { "docubridge_user", "docubridge_password", "report_error", "save_error_to", "save_errorcode_to", "save_success_to", "docubridge_user_mode_connection", "progress_text", "docubridge_use_new_connection", "foundation_url", "email", "save_result_to" };

	public GetUserByEmailAction(IWorkflowEngine engine, IConnectionManager connectionManager, ILogger<GetUserByEmailAction> logger)
	{
		_engine = engine;
		_connectionManager = connectionManager;
		_logger = logger;
	}


	public string Id => $"{ActionIds.GetUserByEmail}";
	public string Category => "Foundation";
	public string Subject => "User Management";
	public string Name => "Get user(s) by email";
	public string LicenseKey => "General";
	public void Execute(IWorkflowAction action, IActionParameters parameters)
	{
		WorkflowExtensionDocuBridge.GetDefaultParameters(_engine, parameters, out string username, out string password, out bool userModeConnection, out bool useNewConnection, out string foundationUrl, out bool reportError, out string saveErrorTo, out string saveErrorCodeTo, out string saveSuccessTo, out string progressText);

		string saveResult = parameters.GetParameterResolved("save_result_to", false, string.Empty).Trim();
		string email = parameters.GetParameterResolved("email", false, string.Empty).Trim();

		// Clearing these before the work means a previous run's error text cannot be read as this
		// run's result.
		_engine.SetVariablesToEmptyString(saveErrorTo, saveErrorCodeTo);

		if (!string.IsNullOrEmpty(saveSuccessTo))
			_engine.SetVariable(saveSuccessTo, bool.FalseString);

		try
		{
			// The email was trimmed above, so an address made only of spaces also fails here,
			// before any progress text is shown or a connection is opened.
			if (string.IsNullOrEmpty(email))
				throw new System.Exception("i18n_txt_rpt_docubridge_error_missing_email");

			WorkflowExtensionDocuBridge.SetProgressText(_engine, action, progressText);

			IDocuBridge connection = _connectionManager.GetConnection(username, password, userModeConnection, useNewConnection, foundationUrl, true);
			// Asks for users whose "email" field matches, and the returned string is stored
			// unchanged.
			string saveData = connection.GetUsers(email, "email");

			if (!string.IsNullOrEmpty(saveResult))
				_engine.SetVariableWithIndirection(saveResult, saveData);
			// Success becomes True only after the result was stored, or when no result variable
			// was named.
			if (!string.IsNullOrEmpty(saveSuccessTo))
				_engine.SetVariable(saveSuccessTo, bool.TrueString);
		}
		catch (System.Exception ex)
		{
			WorkflowExtensionDocuBridge.SetError(_engine, _logger, action, ex, "i18n_txt_rpt_docubridge_error_getting_user_info", reportError, saveErrorTo, saveErrorCodeTo);
		}
	}
}
