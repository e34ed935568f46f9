/*
 * Lists the data pools of every pool type over a docuBridge connection and writes them as one XML
 * document to a file, a workflow variable, or both. Execute reads the shared connection and error
 * parameters through WorkflowExtensionDocuBridge, resets the error variables and the success flag,
 * and then opens a connection through the connection manager. Any exception from connecting,
 * listing or saving goes to SetError with this action's message key, and the success flag stays
 * False.
 */
using System.Xml;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Common;
using System.Collections.Generic;
using Zalvavia.Workflow.Connector;
using Zalvavia.Workflow.Connector.DataTypes;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.docuBridge;
public class GetPoolsAction : IWorkflowExtensionAction
{
	private readonly IWorkflowEngine _engine;
	private readonly IConnectionManager _connectionManager;
	private readonly ILogger<GetPoolsAction> _logger;

	/// <summary>
	/// The first ten names are the shared connection and error settings and match the ten values
	/// GetDefaultParameters returns; the last two choose the outputs.
	/// </summary>
	public IEnumerable<string> Parameters { get; } = new HashSet<string>() { "docubridge_user", "docubridge_password", "report_error", "save_error_to", "save_errorcode_to", "save_success_to", "docubridge_user_mode_connection", "progress_text", "docubridge_use_new_connection", "foundation_url", "save_pools_to_variable", "save_pools_to_file" };
	public GetPoolsAction(IWorkflowEngine engine, IConnectionManager connectionManager, ILogger<GetPoolsAction> logger)
	{
		_engine = engine;
		_connectionManager = connectionManager;
		_logger = logger;
	}

	public string Id => $"{ActionIds.GetPools}";
	public string Category => "docuBridge";
	public string Subject => "Other";
	public string Name => "Get docuBridge data pools";
	public string LicenseKey => "General";
	public void Execute(IWorkflowAction action, IActionParameters parameters)
	{
		WorkflowExtensionDocuBridge.GetDefaultParameters(_engine, parameters, out string username, out string password, out bool userModeConnection, out bool useNewConnection, out string foundationUrl, out bool reportError, out string saveErrorTo, out string saveErrorCodeTo, out string saveSuccessTo, out string progressText);

		string saveVariableName = parameters.GetParameterResolved("save_pools_to_variable", false, string.Empty).Trim();
		string saveFileName = parameters.GetParameterResolved("save_pools_to_file", false, string.Empty);

		_engine.SetVariablesToEmptyString(saveErrorTo, saveErrorCodeTo);

		// Set to False before the try, so any path that ends in the catch block leaves the flag
		// False.
		if (!string.IsNullOrEmpty(saveSuccessTo))
			_engine.SetVariable(saveSuccessTo, bool.FalseString);

		XmlDocument doc = new XmlDocument();
		// The root element exists even when no pools are found, so an empty result still saves as
		// <pools /> and counts as success.
		XmlNode node = doc.AppendChild(doc.CreateElement("pools"));
		try
		{
			WorkflowExtensionDocuBridge.SetProgressText(_engine, action, progressText);

			IDocuBridge connection = _connectionManager.GetConnection(username, password, userModeConnection, useNewConnection, foundationUrl, true);

			// Queries once for each PoolType value, and each pool becomes a pool element with
			// name, type and path attributes.
			foreach (PoolType type in System.Enum.GetValues(typeof(PoolType)))
			{
				foreach (Pool pool in connection.GetPools(type))
				{
					XmlNode pnode = node.AppendChild(doc.Child("pool"));
					pnode.Attributes.Append(doc.Attr("name", pool.Name));
					pnode.Attributes.Append(doc.Attr("type", pool.Type.ToString()));
					pnode.Attributes.Append(doc.Attr("path", pool.Path));
				}
			}

			// The file is written before the variable is set, so a failed save skips both the
			// variable and the success flag.
			if (!string.IsNullOrEmpty(saveFileName))
				doc.Save(saveFileName);
			if (!string.IsNullOrEmpty(saveVariableName))
				_engine.SetVariableWithIndirection(saveVariableName, doc.OuterXml);
			if (!string.IsNullOrEmpty(saveSuccessTo))
				_engine.SetVariable(saveSuccessTo, bool.TrueString);
		}
		catch (System.Exception ex)
		{
			WorkflowExtensionDocuBridge.SetError(_engine, _logger, action, ex, "i18n_txt_rpt_docubridge_error_getting_pools", reportError, saveErrorTo, saveErrorCodeTo);
		}
	}
}
