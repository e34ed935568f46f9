/*
 * Reads one docuBridge user's description and stores it in a workflow variable. Execute gathers
 * the shared connection and error parameters, clears the error variables and sets success to
 * False, then checks the user name before it connects. A missing input, a connection failure and a
 * lookup failure all end in SetError with the description-specific message key.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using System.Collections.Generic;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Connector;
using Zalvavia.Workflow.Connector.DataTypes;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.docuBridge;
public class GetUserDescriptionAction : IWorkflowExtensionAction
{
	private readonly IWorkflowEngine _engine;
	private readonly IConnectionManager _connectionManager;
	private readonly ILogger<GetUserDescriptionAction> _logger;

	public IEnumerable<string> Parameters { get; } = new HashSet<string>() { "docubridge_user", "docubridge_password", "report_error", "save_error_to", "save_errorcode_to", "save_success_to", "docubridge_user_mode_connection", "progress_text", "docubridge_use_new_connection", "foundation_url", "save_description_to", "user_name" };
	public GetUserDescriptionAction(IWorkflowEngine engine, IConnectionManager connectionManager, ILogger<GetUserDescriptionAction> logger)
	{
		_engine = engine;
		_connectionManager = connectionManager;
		_logger = logger;
	}
	public string Id => $"{ActionIds.GetUserDescription}";
	public string Category => "Foundation";
	public string Subject => "User Management";
	public string Name => "Get user description";
	public string LicenseKey => "General";
	public void Execute(IWorkflowAction action, IActionParameters parameters)
	{
		WorkflowExtensionDocuBridge.GetDefaultParameters(_engine, parameters, out string username, out string password, out bool userModeConnection, out bool useNewConnection, out string foundationUrl, out bool reportError, out string saveErrorTo, out string saveErrorCodeTo, out string saveSuccessTo, out string progressText);

		string saveResult = parameters.GetParameterResolved("save_description_to", false, string.Empty).Trim();
		// Unlike the target variable name, the user name is not trimmed, so a name made only of
		// spaces passes the emptiness check and is sent to GetUserInfo as it is.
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
			// Only Description is used from the returned UserInfo. It is written with SetVariable,
			// not with the indirect setter that the actions storing connector strings use.
			UserInfo userinfo = connection.GetUserInfo(user);

			if (!string.IsNullOrEmpty(saveResult))
				_engine.SetVariable(saveResult, userinfo.Description);
			if (!string.IsNullOrEmpty(saveSuccessTo))
				_engine.SetVariable(saveSuccessTo, bool.TrueString);
		}
		catch (System.Exception ex)
		{
			WorkflowExtensionDocuBridge.SetError(_engine, _logger, action, ex, "i18n_txt_rpt_docubridge_error_getting_user_desc", reportError, saveErrorTo, saveErrorCodeTo);
		}
	}
}
