using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using System.Xml;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Internal;

/// <summary>
///     Checks whether a setting/rule is set to an extension implementation that is available in the current environment.
///     If a profile is provided the whole profile is checked.
///     If a setting is provided, the setting is checked
/// </summary>
public class CheckMetaIdAction : IWorkflowExtensionAction
{
	/// <summary>
	///     Constructor
	/// </summary>
	public CheckMetaIdAction(IWorkflowEngine engine, ILogger<CheckMetaIdAction> logger)
	{
		_engine = engine;
		_logger = logger;
	}

	private readonly IWorkflowEngine _engine;
	private readonly ILogger<CheckMetaIdAction> _logger;

	/// <summary>
	///     Unique identifier of entity used in user interface. Format: xxx. Part of the token to manage foreign language.
	/// </summary>
	public string Id
		=> ActionIds.CheckMetaId.ToString();

	/// <summary>
	///     Category of entity such as "Metadata". Used for grouping in user interface, in script, ...
	/// </summary>
	public string Category
		=> nameof(Engine.ExtensionContracts.v1.ActionCategory.Internal);

	/// <summary>
	///     Subject of entity such as "Unstructured data". Used in findings, aggregations, ...
	/// </summary>
	public string Subject
		=> "Profile Verification";

	/// <summary>
	///     Action name as displayed in user interface
	/// </summary>
	public string Name
		=> "Check Extension MetaId";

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
			"meta_id",
			"profile"
		};

	/// <summary>
	///     Execute the action
	/// </summary>
	public void Execute(IWorkflowAction action, IActionParameters parameters)
	{
		var metaId = parameters.GetParameterResolved("meta_id");
		var profile = parameters.GetParameterResolved("profile");

		// A meta_id takes priority: when it is given, the profile is not checked.
		if(!String.IsNullOrEmpty(metaId))
		{
			if(!_engine.CheckIfActionImplementationExists(metaId))
			{
				_engine.Reporting.AddFinding(action, null, null, "Unknown Extension Id", false, false, false, new[] { metaId });
			}
		}
		else if(!String.IsNullOrEmpty(profile))
		{
			var doc = new XmlDocument();
			doc.Load(profile);

			var nodes = doc.SelectNodes("//rule");
			if (nodes == null)
			{
				return;
			}

			foreach (XmlNode node in nodes)
			{
				// Every meta element under a rule's implementation is checked, and each unknown id
				// gives its own finding for that rule.
				var metaNodes = node.SelectNodes("implementation/meta");
				if (metaNodes != null)
					foreach (XmlNode metaNode in metaNodes)
					{
						if (!_engine.CheckIfActionImplementationExists(metaNode.InnerText))
						{
							_engine.Reporting.AddFinding(action, null, null, "Unknown Extension Id: " + metaNode.InnerText, false, false, false, new[] { node.Attributes?["guid"]?.Value });
						}
					}
			}
		}
	}
}
