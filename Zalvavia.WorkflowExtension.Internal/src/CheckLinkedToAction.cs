using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using System.IO;
using System.Xml;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Internal;

/// <summary>
///     Check a profile for possible errors in linked_to references. Called during profile validation.
/// </summary>
public class CheckLinkedToAction : IWorkflowExtensionAction
{
	/// <summary>
	///     Constructor
	/// </summary>
	public CheckLinkedToAction(IWorkflowEngine engine, ILogger<CheckLinkedToAction> logger)
	{
		_engine = engine;
		_logger = logger;
	}

	private readonly IWorkflowEngine _engine;
	private readonly ILogger<CheckLinkedToAction> _logger;

	/// <summary>
	///     Unique identifier of entity used in user interface. Format: xxx. Part of the token to manage foreign language.
	/// </summary>
	public string Id
		=> ActionIds.CheckLinkedTo.ToString();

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
		=> "Check LinkedTo";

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
	/// Resolves variables in p, then makes a relative path relative to the directory of the given
	/// profile file.
	/// </summary>
	private string GetProfilePath(string p, string profile)
	{
		p = _engine.ResolveVariables(p);
		if(!Path.IsPathRooted(p))
		{
			p = Path.Combine(Path.GetDirectoryName(profile)!, p);
		}

		return p;
	}

	/// <summary>
	///     Execute the action
	/// </summary>
	public void Execute(IWorkflowAction action, IActionParameters parameters)
	{
		var profile = parameters.GetParameterResolved("profile");

		if (String.IsNullOrEmpty(profile))
		{
			return;
		}

		var doc = new XmlDocument();
		doc.Load(profile);

		var nodes = doc.SelectNodes("//linked_to");
		if (nodes == null) return;
		
		foreach (XmlNode node in nodes)
		{
			if (!String.IsNullOrEmpty(node.InnerText))
			{
				// A value without "|" is a direct link to a whole profile file; "path|guid" points
				// to one item inside another profile.
				if (!node.InnerText.Contains("|"))
				{
					// The default of two spaces keeps Substring(0, 2) from throwing when the
					// variable is unset; it then fails TryParse and no version finding is raised.
					// A value shorter than two characters still throws.
					var aMVersion = _engine.GetVariable("p_compatibility_version_am", "  ").Substring(0, 2);
					var eVVersion = _engine.GetVariable("p_compatibility_version_ev", "  ").Substring(0, 2);

					// Only the first two characters are compared, so "21.4" gives 21 and raises
					// the finding.
					if (int.TryParse(aMVersion, out var aMVersionInt) && aMVersionInt < 22)
					{
						_engine.Reporting.AddFinding(action, null, null, "Direct link to external profile is supported in aM 22.1 or higher.", false, false, false, new[] { node.ParentNode?.Attributes?["guid"]?.Value });
					}

					if (int.TryParse(eVVersion, out var eVVersionInt) && eVVersionInt < 22)
					{
						_engine.Reporting.AddFinding(action, null, null, "Direct link to external profile is supported in eV 22.1 or higher.", false, false, false, new[] { node.ParentNode?.Attributes?["guid"]?.Value });
					}
					
					// The direct path is tested as given, without GetProfilePath, so a relative
					// path is resolved against the working directory.
					if(!File.Exists(node.InnerText))
					{
						_engine.Reporting.AddFinding(action, null, null, "Invalid LinkedTo reference: Referenced profile not found.", false, false, false, new[] { node.ParentNode?.Attributes?["guid"]?.Value });
					}
				}
				else
				{
					// Only the first two parts are used; a third part after another "|" is
					// ignored.
					var externalProfile = node.InnerText.Split(['|'])[0];
					var targetIdentity = node.InnerText.Split(['|'])[1];

					// Relative external paths are resolved against the directory of
					// r_profile_path_orgxxx.
					externalProfile = GetProfilePath(externalProfile, _engine.GetVariable("r_profile_path_orgxxx", ""));
					if(!File.Exists(externalProfile))
					{
						_engine.Reporting.AddFinding(action, null, null, "Invalid LinkedTo reference: External profile does not exist", false, false, false, new[] { node.ParentNode?.Attributes?["guid"]?.Value });
					}
					else
					{
						var externalProfileDoc = new XmlDocument();
						try
						{
							externalProfileDoc.Load(externalProfile);
							var targetNode = externalProfileDoc.SelectSingleNode("//*[@guid='" + targetIdentity + "']");
							if (targetNode == null)
							{
								_engine.Reporting.AddFinding(action, null, null, "Invalid LinkedTo reference: Referenced item not found in external profile", false, false, false, new[] { node.ParentNode?.Attributes?["guid"]?.Value });
							}
							else
							{
								// Element names must match, so a rule can only link to a rule, and
								// a setting only to a setting.
								if(!targetNode.Name.Equals(node.ParentNode?.Name))
								{
									_engine.Reporting.AddFinding(action, null, null, "Invalid LinkedTo reference: Referenced item type does not match referencing item type.", false, false, false, new[] { node.ParentNode?.Attributes?["guid"]?.Value });
								}
							}
						}
						catch
						{
							_engine.Reporting.AddFinding(action, null, null, "Invalid LinkedTo reference: External profile not valid or encrypted", false, false, false, new[] { node.ParentNode?.Attributes?["guid"]?.Value });
						}
					}
				}
			}
		}
	}
}
