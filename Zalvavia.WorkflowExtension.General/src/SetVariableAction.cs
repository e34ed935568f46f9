namespace Zalvavia.Workflow.Extension.General
{
	using System.Text.RegularExpressions;
	using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
	using Microsoft.Extensions.Logging;
	using System.Collections.Generic;

	/// <summary>
	/// Represents an action to set a variable with a specified value.
	/// </summary>
	/// <remarks>
	/// This class implements the <see cref="IWorkflowExtensionAction"/> interface and provides functionality to set a variable
	/// with a given value. It supports various parameters to customize the behavior, such as regular expression matching, 
	/// string replacement, case conversion, and more. The action can also report results and handle multiple variables.
	/// </remarks>
	/// <value>
	/// The <c>SetVariableAction</c> class is designed to be used within a workflow engine, where it processes parameters
	/// and applies transformations to the input value before assigning it to the specified variable(s).
	/// </value>
	public class SetVariableAction : IWorkflowExtensionAction
	{
		private readonly IWorkflowEngine _engine;
		private readonly ILogger<SetVariableAction> _logger;

		public SetVariableAction(IWorkflowEngine engine, ILogger<SetVariableAction> logger)
		{
			_engine = engine;
			_logger = logger;
		}

		public IEnumerable<string> Parameters { get; } = new HashSet<string>
		{
			"variable",
			"value",
			"regex",
			"replace_this",
			"replace_with",
			"prefix",
			"suffix",
			"report_result",
			"match_all",
			"match_all_concat",
			"regex_case_sensitive_mode",
			"case_mode",
			"replace_ignore_case",
			"trim"
		};

		public string Id
			=> ActionIds.SetVariable.ToString();

		public string Category
			=> "General";

		public string Subject
			=> "Variable";

		public string Name
			=> "Set Value";

		public string LicenseKey
			=> "General";

		/// <summary>
		/// Steps run in a fixed order: trim, regex, replace, prefix, suffix, case change. Prefix
		/// and suffix are added after the replace, so replace_this never touches them, while
		/// case_mode still changes them.
		/// </summary>
		public void Execute(IWorkflowAction action, IActionParameters parameters)
		{
			string variableName = parameters.GetParameterResolved("variable", false);
			string variablesSeparator = parameters.GetParameterResolved("variable_separator", false, ",");
			string value = parameters.GetParameterResolved("value", false);
			string regex = parameters.GetParameterResolved("regex", false);
			string replace_this = parameters.GetParameterResolved("replace_this", false, string.Empty);
			string replace_with = parameters.GetParameterResolved("replace_with", false, string.Empty);
			string suffix = parameters.GetParameterResolved("suffix", false, string.Empty);
			string prefix = parameters.GetParameterResolved("prefix", false, string.Empty);
			bool report_result
				= _engine.BoolFromString(parameters.GetParameterResolved("report_result", true, @"false"));
			bool match_all
				= _engine.BoolFromString(parameters.GetParameterResolved("match_all", true, @"false"));
			string match_all_concat
				= parameters.GetParameterResolved("match_all_concat", false, string.Empty);
			bool regex_case_sensitive_mode
				= _engine.BoolFromString(parameters.GetParameterResolved("regex_case_sensitive_mode", true, @"false"));
			bool replace_ignore_case =
				_engine.BoolFromString(parameters.GetParameterResolved("replace_ignore_case", true, @"false"));
			string case_mode = parameters.GetParameterResolved("case_mode", true, string.Empty);
			bool trim = _engine.BoolFromString(parameters.GetParameterResolved("trim", true, @"false"));

			// -- sanity checks, can't live without a variable name.
			if (string.IsNullOrEmpty(variableName))
			{
				variableName = string.Empty;
			}

			if (string.IsNullOrEmpty(value))
			{
				value = string.Empty;
			}

			// Trim is only used for this check. The whitespace-only test needs variableName to be
			// non-null, which the lines above make sure of.
			if (string.IsNullOrEmpty(variableName.Trim()))
			{
				_logger.LogError("Missing variable to assign the value");
				return;
			}

			// An empty match_all_concat falls back to a comma, so matches are never joined with
			// nothing between them.
			if (string.IsNullOrEmpty(match_all_concat))
			{
				match_all_concat = ",";
			}

			if (trim)
			{
				value = value.Trim();
			}

			// With match_all off, only the first match is kept, and no match gives an empty
			// string. Case-insensitive matching is the default.
			if (!string.IsNullOrEmpty(regex))
			{
				if (!match_all)
				{
					value = Regex.Match(value, regex, regex_case_sensitive_mode ? RegexOptions.None : RegexOptions.IgnoreCase).ToString();
				}
				else
				{
					string concatMatches = string.Empty;
					foreach (var match in Regex.Matches(value, regex,
						         regex_case_sensitive_mode ? RegexOptions.None : RegexOptions.IgnoreCase))
					{
						// The separator goes only between matches, so "a1b2" with regex \d gives
						// "1,2". An empty match leaves concatMatches empty, so the next match is
						// added with no separator before it.
						concatMatches += string.IsNullOrEmpty(concatMatches) ? match.ToString() : match_all_concat + match;
					}

					value = concatMatches;
				}
			}

			if (!string.IsNullOrEmpty(replace_this))
			{
				if (replace_ignore_case)
				{
					// This comparison uses the current culture, not the invariant one, so what
					// counts as equal can depend on the host's culture.
					value = value.Replace(replace_this, replace_with, StringComparison.CurrentCultureIgnoreCase);
				}
				else
				{
					value = value.Replace(replace_this, replace_with);
				}
			}

			if (!string.IsNullOrEmpty(prefix))
			{
				value = prefix + value;
			}

			if (!string.IsNullOrEmpty(suffix))
			{
				value += suffix;
			}

			// case_mode is matched without regard to case. Any value other than to_upper or
			// to_lower leaves the text as it is. ToUpper and ToLower use the current culture.
			if (case_mode.Equals("to_upper", StringComparison.InvariantCultureIgnoreCase))
			{
				value = value.ToUpper();
			}

			if (case_mode.Equals("to_lower", StringComparison.InvariantCultureIgnoreCase))
			{
				value = value.ToLower();
			}

			// split the variables
			if (string.IsNullOrEmpty(variablesSeparator))
			{
				variablesSeparator = ",";
			}

			// One value can go to several variables, for example "a, b,,c" gives a, b and c. Empty
			// entries are dropped and each name is trimmed.
			var variables = variableName.Split(variablesSeparator, StringSplitOptions.RemoveEmptyEntries);
			foreach (string variable in variables)
			{
				_engine.SetVariable(variable.Trim(), value);
			}

			if (report_result)
			{
				// The finding records the final text after all steps have run.
				_engine.Reporting.AddFinding(action, null, null!, string.Empty, false, false, false, value);
			}
		}
	}
}
