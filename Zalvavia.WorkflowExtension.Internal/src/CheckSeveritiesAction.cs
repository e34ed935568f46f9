using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using System.Xml;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Internal;

/// <summary>
///     Check a profile for possible errors in the severities definition. Called during profile validation.
/// </summary>
public class CheckSeveritiesAction : IWorkflowExtensionAction
{
	/// <summary>
	///     Constructor
	/// </summary>
	public CheckSeveritiesAction(IWorkflowEngine engine, ILogger<CheckSeveritiesAction> logger)
	{
		_engine = engine;
		_logger = logger;
	}

	private readonly IWorkflowEngine _engine;
	private readonly ILogger<CheckSeveritiesAction> _logger;

	/// <summary>
	///     Unique identifier of entity used in user interface. Format: xxx. Part of the token to manage foreign language.
	/// </summary>
	public string Id
		=> ActionIds.CheckSeverities.ToString();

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
		=> "Check Severities";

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

		if (String.IsNullOrEmpty(profile))
		{
			return;
		}

		var doc = new XmlDocument();
		doc.Load(profile);

		// With no severity levels, the numeric, uniqueness and rule checks are all skipped, as
		// nothing could pass them.
		var sevCount = doc.SelectNodes("//severities/severity/@level")?.Count ?? 0;
		if(sevCount == 0)
		{
			_engine.Reporting.AddFinding(action, null, null, "Severity Definition", false, false, false, new[] { "There are no severities defined" });
			return;
		}

		var sevs = new List<int>();
		var nodes = doc.SelectNodes("//severities/severity/@level");
		if (nodes != null)
		{
			foreach (XmlNode node in nodes)
			{
				if (!int.TryParse(node.Value, out var sev))
				{
					// A value that is not an int is reported and left out of sevs, so rules using
					// it are also reported as undefined.
					_engine.Reporting.AddFinding(action, null, null, "Severity Definition", false, false, false, new[] { "Severities must be numeric. Found value: " + node.Value });
				}
				else
				{
					sev = Convert.ToInt32(node.Value);
					if (sevs.Contains(sev))
					{
						// A duplicate is reported once per extra occurrence and kept only once.
						_engine.Reporting.AddFinding(action, null, null, "Severity Definition", false, false, false, new[] { "Severities must be unique. Found duplicate value: " + node.Value });
					}
					else
					{
						sevs.Add(sev);
					}
				}
			}
		}

		// After sorting, the values must run 1, 2, 3, ..., e.g. {1,2,4} or {2,3} gives one finding
		// and the loop stops at the first gap.
		sevs.Sort();
		var last = 0;
		foreach (var sev in sevs)
		{
			if(sev != last + 1)
			{
				_engine.Reporting.AddFinding(action, null, null, "Severity Definition", false, false, false, new[] { "Severities must be consecutive (no gaps) and start with 1." });
				break;
			}
			last = sev;
		}

		nodes = doc.SelectNodes("//rule");
		if (nodes != null)
		{
			foreach (XmlNode node in nodes)
			{
				// A missing severity attribute becomes an empty string, which fails the parse and
				// is reported as not numeric.
				var ruleSev = node.Attributes?["severity"]?.Value ?? String.Empty;
				if(!int.TryParse(ruleSev, out var ruleSevInt))
				{
					_engine.Reporting.AddFinding(action, null, null, "Rule Severity is not numeric: " + ruleSev, false, false, false, new[] { node.Attributes?["guid"]?.Value });
				}
				else if(!sevs.Contains(ruleSevInt))
				{
					_engine.Reporting.AddFinding(action, null, null, "Rule Severity is not defined: " + ruleSev, false, false, false, new[] { node.Attributes?["guid"]?.Value });
				}
			}
		}
	}
}
