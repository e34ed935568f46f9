/*
 * Reads one docuBridge user's email address and stores it in a workflow variable. It follows the
 * same sequence as the other user actions: shared parameters, cleared error variables, success set
 * to False, input check, progress text, connection, lookup, and then outputs. Any exception,
 * including the one raised for a missing user name, goes to SetError with the email-specific
 * message key.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using System.Collections.Generic;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Connector;
using Zalvavia.Workflow.Connector.DataTypes;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.docuBridge;
public class GetUserEmailAction : IWorkflowExtensionAction
{
	private readonly IWorkflowEngine _engine;
	private readonly IConnectionManager _connectionManager;
	private readonly ILogger<GetUserEmailAction> _logger;

	public IEnumerable<string> Parameters { get; } = new HashSet<string>() { "docubridge_user", "docubridge_password", "report_error", "save_error_to", "save_errorcode_to", "save_success_to", "docubridge_user_mode_connection", "progress_text", "docubridge_use_new_connection", "foundation_url", "save_email_to", "user_name" };
	public GetUserEmailAction(IWorkflowEngine engine, IConnectionManager connectionManager, ILogger<GetUserEmailAction> logger)
	{
		_engine = engine;
		_connectionManager = connectionManager;
		_logger = logger;
	}

	public string Id => $"{ActionIds.GetUserEmail}";
	public string Category => "Foundation";
	public string Subject => "User Management";
	public string Name => "Get user email";
	public string LicenseKey => "General";
	public void Execute(IWorkflowAction action, IActionParameters parameters)
	{
		WorkflowExtensionDocuBridge.GetDefaultParameters(_engine, parameters, out string username, out string password, out bool userModeConnection, out bool useNewConnection, out string foundationUrl, out bool reportError, out string saveErrorTo, out string saveErrorCodeTo, out string saveSuccessTo, out string progressText);

		// Not trimmed, so " admin " reaches GetUserInfo with its spaces, while save_email_to below
		// is trimmed.
		string user = parameters.GetParameterResolved("user_name", false, string.Empty);
		string saveEmail = parameters.GetParameterResolved("save_email_to", false, string.Empty).Trim();

		_engine.SetVariablesToEmptyString(saveErrorTo, saveErrorCodeTo);

		if (!string.IsNullOrEmpty(saveSuccessTo))
			_engine.SetVariable(saveSuccessTo, bool.FalseString);

		try
		{
			if (string.IsNullOrEmpty(user))
				throw new System.Exception("i18n_txt_rpt_docubridge_error_missing_username");

			// Progress text is set only after the input check, so a missing user name fails
			// without changing it.
			WorkflowExtensionDocuBridge.SetProgressText(_engine, action, progressText);

			IDocuBridge connection = _connectionManager.GetConnection(username, password, userModeConnection, useNewConnection, foundationUrl, true);
			UserInfo userinfo = connection.GetUserInfo(user);

			// EMail from UserInfo is written directly. When no target variable is given, the
			// lookup still runs and only the success flag records the outcome.
			if (!string.IsNullOrEmpty(saveEmail))
				_engine.SetVariable(saveEmail, userinfo.EMail);
			if (!string.IsNullOrEmpty(saveSuccessTo))
				_engine.SetVariable(saveSuccessTo, bool.TrueString);
		}
		catch (System.Exception ex)
		{
			WorkflowExtensionDocuBridge.SetError(_engine, _logger, action, ex, "i18n_txt_rpt_docubridge_error_getting_email_address", reportError, saveErrorTo, saveErrorCodeTo);
		}
	}
}
