/*
 * Sets one or more variables to an integer parsed from a text value, optionally extracted by a
 * regular expression first and then changed by one arithmetic step given as "OP:number". Parsing,
 * arithmetic and assignment run inside one try block, so any failure there is logged and leaves
 * every variable unwritten. A bad regex pattern, which is applied outside the try block, throws
 * out of Execute.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.General
{
	public class SetVariableIntegerAction : IWorkflowExtensionAction
	{
		private readonly IWorkflowEngine _engine;
		private readonly ILogger<SetVariableIntegerAction> _logger;
		public IEnumerable<string> Parameters { get; } = new HashSet<string> { "variable", "value", "regex", "modificator", "report_result", "regex_case_sensitive_mode" };
		public SetVariableIntegerAction(IWorkflowEngine engine, ILogger<SetVariableIntegerAction> logger)
		{
			_engine = engine;
			_logger = logger;
		}

		public string Id
			=> ActionIds.SetVariableInteger.ToString();

		public string Category
			=> "General";

		public string Subject
			=> "Variable";

		public string Name
			=> "Set Value, Integer";

		public string LicenseKey
			=> "General";

		public void Execute(IWorkflowAction action, IActionParameters parameters)
		{
			string varName = parameters.GetParameterResolved("variable", false);
			string varSep = parameters.GetParameterResolved("variable_separator", false, ",");
			var value = parameters.GetParameterResolved("value", false);
			var regex = parameters.GetParameterResolved("regex", false);
			var vModificator = parameters.GetParameterResolved("modificator", false, string.Empty);

			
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
					regex_case_sensitive_mode ? RegexOptions.None : RegexOptions.IgnoreCase).ToString();
			try
			{
				// Convert.ToInt32 parses with the current culture and accepts only whole numbers.
				// "3.7" or an empty value throws a FormatException, and text beyond the int range
				// throws an OverflowException.
				int result = Convert.ToInt32(value);
				if (!string.IsNullOrEmpty(vModificator))
				{
					int vInt = 0;
					// An operand that fails to parse, or text with no colon such as "ADD5", leaves
					// the operand at 0.
					try { vInt = Convert.ToInt32(vModificator.Substring(vModificator.IndexOf(":") + 1)); }
					catch {
						// ignored
					}
					switch (vModificator.Substring(0,3))
					{
						case "ADD":
							result += vInt;
							break;
						case "SUB":
							result -= vInt;
							break;
						case "MUL":
							result *= vInt;
							break;
						case "DIV":
							// Integer division truncates toward zero, so 7 with "DIV:2" gives 3. A
							// zero operand throws a DivideByZeroException, which the catch block
							// logs before any variable is set.
							result /= vInt;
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
					_engine.Reporting.AddFinding(action, null, null, string.Empty, false, false, false,
						result.ToString());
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
