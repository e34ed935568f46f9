/*
 * Sets one or more variables to a double parsed from a text value, optionally cut down by a
 * regular expression first and then adjusted by one arithmetic step. The regex step runs outside
 * the try block, so an invalid pattern throws out of Execute. Parsing, arithmetic and assignment
 * run inside the try block, so any failure there is only logged, and no variable is written and
 * nothing is reported.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
// ReSharper disable MergeConditionalExpression

namespace Zalvavia.Workflow.Extension.General
{
	using System.Globalization;

	public class SetVariableDoubleAction : IWorkflowExtensionAction
	{
		private readonly IWorkflowEngine _engine;
		private readonly ILogger<SetVariableDoubleAction> _logger;

		public SetVariableDoubleAction(IWorkflowEngine engine, ILogger<SetVariableDoubleAction> logger)
		{
			_engine = engine;
			_logger = logger;
		}

		public IEnumerable<string> Parameters { get; } = new HashSet<string>
			{"variable", "value", "regex", "modificator", "report_result", "culture", "regex_case_sensitive_mode"};

		public string Id
			=> ActionIds.SetVariableDouble.ToString();

		public string Category
			=> "General";

		public string Subject
			=> "Variable";

		public string Name
			=> "Set Value, Double";

		public string LicenseKey
			=> "General";

		public void Execute(IWorkflowAction action, IActionParameters parameters)
		{
			string varName = parameters.GetParameterResolved("variable", false);
			string varSep = parameters.GetParameterResolved("variable_separator", false, ",");
			var value = parameters.GetParameterResolved("value", false);
			var regex = parameters.GetParameterResolved("regex", false);
			var vModificator = parameters.GetParameterResolved("modificator", false, string.Empty);
			// The culture drives both parses, so with "de-DE" a value of "1,5" reads as 1.5. An
			// empty culture falls back to en-US below.
			var vCulture = parameters.GetParameterResolved("culture", false, "en-US");
			
			var report_result 
				= _engine.BoolFromString(parameters.GetParameterResolved("report_result", true, @"false"));
			var regex_case_sensitive_mode
				= _engine.BoolFromString(parameters.GetParameterResolved("regex_case_sensitive_mode", true, @"false"));
			// -- sanity checks, can't live without a variable name.
			if (string.IsNullOrEmpty(varName))
				varName = string.Empty;
			if (string.IsNullOrEmpty(value))
				value = string.Empty;
			if (!string.IsNullOrEmpty(regex))
				value = Regex.Match(value, regex, 
					regex_case_sensitive_mode ? RegexOptions.None : RegexOptions.IgnoreCase)
					.ToString();
			if (string.IsNullOrEmpty(vCulture))
				vCulture = "en-US";
			try
			{
				// An empty value, including the empty result of a regex with no match, makes this
				// throw a FormatException, which the catch block logs.
				double result = Convert.ToDouble(value, new CultureInfo(vCulture));
				if (!string.IsNullOrEmpty(vModificator))
				{
					double vDouble = 0;
					// The operand is everything after the first colon, or the whole string when
					// there is no colon. If it does not parse, the operand stays 0, so "DIV:x"
					// divides by zero and yields infinity or NaN.
					try { vDouble = Convert.ToDouble(vModificator.Substring(vModificator.IndexOf(":")
							+ 1), new CultureInfo(vCulture));
					}
					catch
					{
						// ignored
					}
					// The first three characters choose the operation and must be upper case. An
					// unknown code leaves the result unchanged, and a modificator shorter than
					// three characters throws and is logged. Example: value "12.5" with "DIV:4"
					// gives 3.125.
					switch (vModificator.Substring(0, 3))
					{
						case "ADD":
							result += vDouble;
							break;
						case "SUB":
							result -= vDouble;
							break;
						case "MUL":
							result *= vDouble;
							break;
						case "DIV":
							result /= vDouble;
							break;
					}
				}

				if (string.IsNullOrEmpty(varSep))
				{
					varSep = ",";
				}

				var variables = varName.Split(varSep, StringSplitOptions.RemoveEmptyEntries);
				foreach (var variable in variables)
				{
					_engine.SetVariable(variable.Trim(), result);
				}
				
				if (report_result)
					_engine.Reporting.AddFinding(action, null, parameters.ModParams, string.Empty, false, false, false, result.ToString());
			}
			catch (Exception e)
			{
				_logger.LogError(e, e.Message);
				_logger.LogInformation("Error setting integer variable {0} from {1} or  applying {2}",
					varName, value, vModificator);
			}
		}
	}
}
