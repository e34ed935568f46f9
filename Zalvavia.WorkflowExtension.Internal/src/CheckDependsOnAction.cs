using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using System.Xml;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Internal;

/// <summary>
///     Check a profile for possible errors in depends_on lists. Called during profile validation.
/// </summary>
public class CheckDependsOnAction : IWorkflowExtensionAction
{
	/// <summary>
	///     Constructor
	/// </summary>
	public CheckDependsOnAction(IWorkflowEngine engine, ILogger<CheckDependsOnAction> logger)
	{
		_engine = engine;
		_logger = logger;
	}

	private readonly IWorkflowEngine _engine;
	private readonly ILogger<CheckDependsOnAction> _logger;

	/// <summary>
	///     Unique identifier of entity used in user interface. Format: xxx. Part of the token to manage foreign language.
	/// </summary>
	public string Id
		=> ActionIds.CheckDependsOn.ToString();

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
		=> "Check DependsOn";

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
			"profile"
		};

	/// <summary>
	///     Execute the action
	/// </summary>
	public void Execute(IWorkflowAction action, IActionParameters parameters)
	{
		var profile = parameters.GetParameterResolved("profile");

		// With no profile the check ends quietly and reports nothing.
		if (String.IsNullOrEmpty(profile))
		{
			return;
		}

		var doc = new XmlDocument();
		doc.Load(profile);

		// First pass collects every rule guid so that depends_on can point to rules defined later
		// in the file.
		var guids = new List<string>();
		var nodes = doc.SelectNodes("//rule/@guid");
		if (nodes != null)
		{
			foreach (XmlNode node in nodes)
			{
				if(node != null)
				{
					guids.Add(node.Value);
				}
			}
		}
	
		nodes = doc.SelectNodes("//rule");
		if (nodes != null)
		{
			foreach (XmlNode node in nodes)
			{
				var dependsOn = node.Attributes?["depends_on"]?.Value;
				if (!String.IsNullOrEmpty(dependsOn))
				{
					string toCheck;
					// For "[*]" entries only the form with "[text" is checked: the guid is the
					// part between "[*]" and "[text", e.g. "[*]abc[text=x]" gives "abc".
					if(dependsOn.StartsWith("[*]"))
					{
						toCheck = dependsOn.Substring("[*]".Length);
						if(!dependsOn.Contains("[text"))
						{
							continue; //we don't check other variants here
						}

						toCheck = toCheck.Substring(0, toCheck.IndexOf("[text", StringComparison.Ordinal));
					}
					else
					{
						toCheck = dependsOn;
						// Otherwise only the first comma-separated entry is checked, e.g.
						// "abc,def" checks "abc" only.
						if(dependsOn.Contains(','))
						{
							toCheck = dependsOn.Substring(0, dependsOn.IndexOf(",", StringComparison.Ordinal));
						}
					}

					if(!guids.Contains(toCheck))
					{
						// The finding names the rule that holds the bad reference, not the missing
						// guid.
						_engine.Reporting.AddFinding(action, null, null, "Invalid rule guid in depends_on: ", false, false, false, new[] { node.Attributes?["guid"]?.Value });
					}
				}
			}
		}
	}
}
