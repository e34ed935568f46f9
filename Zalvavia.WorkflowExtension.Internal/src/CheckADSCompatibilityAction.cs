using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using Trinet.Core.IO.Ntfs;
using System.IO;

namespace Zalvavia.Workflow.Extension.Internal;

/// <summary>
///     Checks whether a file is available on the NTFS drive of the Windows client that hosts the Zalvavia.Connector.File.
///     This is required for Alternate NTFS Data Streams (ADS).
/// </summary>
public class CheckADSCompatibilityAction : IWorkflowExtensionAction
{
	/// <summary>
	///     Constructor
	/// </summary>
	public CheckADSCompatibilityAction(IWorkflowEngine engine, ILogger<CheckADSCompatibilityAction> logger)
	{
		_engine = engine;
		_logger = logger;
	}

	private readonly IWorkflowEngine _engine;
	private readonly ILogger<CheckADSCompatibilityAction> _logger;

	/// <summary>
	///     Unique identifier of entity used in user interface. Format: xxx. Part of the token to manage foreign language.
	/// </summary>
	public string Id
		=> ActionIds.CheckADSCompatibility.ToString();

	/// <summary>
	///     Category of entity such as "Metadata". Used for grouping in user interface, in script, ...
	/// </summary>
	public string Category
		=> nameof(Engine.ExtensionContracts.v1.ActionCategory.Internal);

	/// <summary>
	///     Subject of entity such as "Unstructured data". Used in findings, aggregations, ...
	/// </summary>
	public string Subject
		=> "Alternate NTFS Data Streams";

	/// <summary>
	///     Action name as displayed in user interface
	/// </summary>
	public string Name
		=> "Check ADS Compatibility";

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
			"file",
			"save_result_to",
			"save_success_to",
			"save_error_to",
			"report_error",
		};

	/// <summary>
	///     Execute the action
	/// </summary>
	public void Execute(IWorkflowAction action, IActionParameters parameters)
	{
		var file = parameters.GetParameterResolved("file");
		var savevar = parameters.GetParameterResolved("save_result_to");

		var successVarName = parameters.GetParameterResolved("save_success_to");
		var errorNameVarName = parameters.GetParameterResolved("save_error_to");
		var reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, "false"));

		// Success is set first and only the outer catch hands it to HandleError, so an ADS failure
		// on its own still counts as success.
		if (!String.IsNullOrEmpty(successVarName))
		{
			_engine.SetVariable(successVarName, "true");
		}

		try
		{
			// A missing file is the only case that reaches HandleError; ADS trouble is caught by
			// the inner block and turned into "false".
			if (!File.Exists(file))
			{
				throw new FileNotFoundException();
			}

			try
			{
				var fileInfo = new FileInfo(file);
				// Deleting a stream under a fresh random guid name acts as a probe: if the call
				// returns without throwing, the result is "true", and any exception gives "false".
				FileSystem.DeleteAlternateDataStream(fileInfo, Guid.NewGuid().ToString());

				if (!String.IsNullOrEmpty(savevar))
				{
					_engine.SetVariable(savevar, "true");
				}
			}
			catch
			{
				if (!String.IsNullOrEmpty(savevar))
				{
					_engine.SetVariable(savevar, "false");
				}
			}
		}
		catch (Exception ex)
		{
			_engine.HandleError(action, successVarName, errorNameVarName, reportError, String.Empty, "Error checking for ADS compatibility", ex);
		}
	}
}
