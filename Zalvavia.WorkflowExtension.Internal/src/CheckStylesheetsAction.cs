using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using System.Xml;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.Internal;

/// <summary>
///     Check a profile for possible errors in stylesheet definitions. Called during profile validation.
/// </summary>
public class CheckStylesheetsAction : IWorkflowExtensionAction
{
	/// <summary>
	///     Constructor
	/// </summary>
	public CheckStylesheetsAction(IWorkflowEngine engine, ILogger<CheckStylesheetsAction> logger)
	{
		_engine = engine;
		_logger = logger;
	}

	private readonly IWorkflowEngine _engine;
	private readonly ILogger<CheckStylesheetsAction> _logger;

	/// <summary>
	///     Unique identifier of entity used in user interface. Format: xxx. Part of the token to manage foreign language.
	/// </summary>
	public string Id
		=> ActionIds.CheckStylesheets.ToString();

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
		=> "Check Stylesheets";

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


		// A sheet counts as found when it exists as given or under ConfigPath\Styles.
		var nodes = doc.SelectNodes("//rule");
		if (nodes != null)
		{
			foreach (XmlNode node in nodes)
			{
				var sheet = node.SelectSingleNode("report/@style")?.Value;
				if(!String.IsNullOrEmpty(sheet) && !File.Exists(sheet) && !File.Exists(Path.Combine(_engine.Config.ConfigPath, "Styles", sheet)))
				{
					_engine.Reporting.AddFinding(action, null, null, "Stylesheet not found: " + sheet, false, false, false, new[] { node.Attributes?["guid"]?.Value });
				}
			}
		}

		// Main stylesheet findings carry the sheet name, since a setting has no rule guid.
		nodes = doc.SelectNodes("//settings/setting[@name='p_report_stylesheet_main']");
		if (nodes != null)
		{
			foreach (XmlNode node in nodes)
			{
				var sheet = node.InnerText;
				if (!String.IsNullOrEmpty(sheet) && !File.Exists(sheet) && !File.Exists(Path.Combine(_engine.Config.ConfigPath, "Styles", sheet)))
				{
					_engine.Reporting.AddFinding(action, null, null, "Stylesheet not found: " + sheet, false, false, false, new[] { sheet });
				}
			}
		}
		
		nodes = doc.SelectNodes("//settings/setting[@name='p_report_stylesheet_summary']");
		if (nodes != null)
		{
			foreach (XmlNode node in nodes)
			{
				var sheet = node.InnerText;
				// "n/a" marks the summary stylesheet as not used and is never looked up.
				if (!String.IsNullOrEmpty(sheet) && !sheet.Equals("n/a") && !File.Exists(sheet) && !File.Exists(Path.Combine(_engine.Config.ConfigPath, "Styles", sheet)))
				{
					_engine.Reporting.AddFinding(action, null, null, "Stylesheet not found: " + sheet, false, false, false, new[] { sheet });
				}
			}
		}
	}
}
