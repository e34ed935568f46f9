using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Internal;

/// <summary>
///     Change the severity of an activity or check
/// </summary>
public class ChangeSeverityAction : IWorkflowExtensionAction
{
	/// <summary>
	///     Constructor
	/// </summary>
	public ChangeSeverityAction(IWorkflowEngine engine, ILogger<ChangeSeverityAction> logger)
	{
		_engine = engine;
		_logger = logger;
	}

	private readonly IWorkflowEngine _engine;
	private readonly ILogger<ChangeSeverityAction> _logger;

	/// <summary>
	///     Unique identifier of entity used in user interface. Format: xxx. Part of the token to manage foreign language.
	/// </summary>
	public string Id
		=> ActionIds.ChangeSeverity.ToString();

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
		=> "Change Severity";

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
			"activity_guid",
			"severity",
			"save_success_to",
			"save_error_to",
			"report_error",
		};

	/// <summary>
	///     Execute the action
	/// </summary>
	public void Execute(IWorkflowAction action, IActionParameters parameters)
	{
		var activityGuid = parameters.GetParameterResolved("activity_guid", false);
		var severity = parameters.GetParameterResolved("severity", false);
		var successVarName = parameters.GetParameterResolved("save_success_to", false, string.Empty).Trim();
		var errorNameVarName = parameters.GetParameterResolved("save_error_to", false, string.Empty).Trim();
		var reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));

		var wi = action.Activity;
		try
		{
			// An empty activity_guid keeps the activity that runs this action; a given guid
			// replaces it, and an unknown guid gives null and is reported below.
			if (!String.IsNullOrEmpty(activityGuid))
			{
				wi = _engine.Profile.GetActivity(activityGuid);
			}

			if (wi == null)
			{
				throw new Exception("Activity not found.");
			}

			// Severity must parse as an int; "3" works, "high" or "" fails and goes to HandleError
			// without changing anything.
			if (!int.TryParse(severity, out var severityValue))
			{
				throw new Exception("Value for severity must be numeric.");
			}

			// The change is made only after both checks pass, so a failed lookup or parse leaves
			// the item untouched.
			_engine.ChangeWorkflowItemStatus(wi.Guid, severity: severityValue);

			// The success variable is set to "true" only after the change; on an error HandleError
			// receives its name.
			if (!String.IsNullOrEmpty(successVarName))
			{
				_engine.SetVariable(successVarName, "true");
			}
		}
		catch (Exception ex)
		{
			// Every failure above, including engine errors, ends here instead of leaving Execute.
			_engine.HandleError(action, successVarName, errorNameVarName, reportError, String.Empty, "Error changing severity", ex);
		}
	}
}
