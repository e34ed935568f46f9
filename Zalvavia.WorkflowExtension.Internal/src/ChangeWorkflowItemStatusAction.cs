using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Zalvavia.Workflow.Common;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Internal;

/// <summary>
///     Enable or disable a workflow item (activity or check) and/or change its visibility
/// </summary>
public class ChangeWorkflowItemStatusAction : IWorkflowExtensionAction
{
	/// <summary>
	///     Constructor
	/// </summary>
	public ChangeWorkflowItemStatusAction(IWorkflowEngine engine, ILogger<ChangeWorkflowItemStatusAction> logger)
	{
		_engine = engine;
		_logger = logger;
	}

	private readonly IWorkflowEngine _engine;
	private readonly ILogger<ChangeWorkflowItemStatusAction> _logger;

	/// <summary>
	///     Unique identifier of entity used in user interface. Format: xxx. Part of the token to manage foreign language.
	/// </summary>
	public string Id
		=> ActionIds.ChangeWorkflowItemStatus.ToString();

	/// <summary>
	///     Category of entity such as "Metadata". Used for grouping in user interface, in script, ...
	/// </summary>
	public string Category
		=> nameof(Engine.ExtensionContracts.v1.ActionCategory.Internal);

	/// <summary>
	///     Subject of entity such as "Unstructured data". Used in findings, aggregations, ...
	/// </summary>
	public string Subject
		=> nameof(Engine.ExtensionContracts.v1.ActionSubject.Reporting);

	/// <summary>
	///     Action name as displayed in user interface
	/// </summary>
	public string Name
		=> "Change Workflow Item Status";

	/// <summary>
	///     Specifies under which license this action is available
	/// </summary>
	public string LicenseKey
		=> "General";

	/// <summary>
	///     Parameters that may be used with this action
	/// </summary>
	public IEnumerable<string> Parameters { get; } = 
		new HashSet<string>
		{
			"item_guid",
			"is_enabled",
			"is_visible",
			"save_success_to",
			"save_error_to",
			"report_error",
		};

	/// <summary>
	///     Execute the action
	/// </summary>
	public void Execute(IWorkflowAction action, IActionParameters parameters)
	{
		var itemGuid = parameters.GetParameterResolved("item_guid", false);
		var isEnabled = parameters.GetParameterResolved("is_enabled", false);
		var isVisible = parameters.GetParameterResolved("is_visible", false);
		var successVarName = parameters.GetParameterResolved("save_success_to", false, string.Empty).Trim();
		var errorNameVarName = parameters.GetParameterResolved("save_error_to", false, string.Empty).Trim();
		var reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));

		// Unlike ChangeSeverityAction, success is set to "true" before the change; HandleError
		// receives the variable name when the change throws.
		if (!String.IsNullOrEmpty(successVarName))
		{
			_engine.SetVariable(successVarName, "true");
		}

		try
		{
			// Each flag goes through NullableBoolFromString, so is_enabled and is_visible are
			// converted separately and are passed on as nullable values.
			_engine.ChangeWorkflowItemStatus(itemGuid, _engine.NullableBoolFromString(isEnabled), _engine.NullableBoolFromString(isVisible));
		}
		catch (Exception ex)
		{
			// The error text is localized through the i18n key, with the English text as its
			// default.
			_engine.HandleError(action, successVarName, errorNameVarName, reportError, String.Empty, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_internal_error_changing_item", "Error changing workflow item"), ex);
		}
	}
}
