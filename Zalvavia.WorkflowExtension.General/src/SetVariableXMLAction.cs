/*
 * Copies the resolved value text, unchanged, into every variable listed in the separated variable
 * parameter. Each name goes through the engine's SetVariableWithIndirection rather than
 * SetVariable, and no parsing or XML handling happens in this class.
 */
using System;
using System.Collections.Generic;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.General
{
	public class SetVariableXMLAction : IWorkflowExtensionAction
	{
		private readonly IWorkflowEngine _engine;
		public IEnumerable<string> Parameters { get; } = new HashSet<string> { "variable", "value" };
		private readonly ILogger<SetVariableXMLAction> _logger;
		public SetVariableXMLAction(IWorkflowEngine engine, ILogger<SetVariableXMLAction> logger)
		{
			_engine = engine;
			_logger = logger;
		}
		
		public string Id
			=> ActionIds.SetVariableXML.ToString();

		public string Category
			=> "General";

		public string Subject
			=> "Variable";

		public string Name
			=> "Set Value, XML";

		public string LicenseKey
			=> "General";

		public void Execute(IWorkflowAction action, IActionParameters parameters)
		{
			string varName = parameters.GetParameterResolved("variable", false);
			string varSep = parameters.GetParameterResolved("variable_separator", false, ",");
			var value = parameters.GetParameterResolved("value", false);
			if (string.IsNullOrEmpty(varName))
				varName = string.Empty;
			if (string.IsNullOrEmpty(varSep))
				varSep = ",";
			if (string.IsNullOrEmpty(value))
				value = string.Empty;


			// Names are split on the separator with empty entries dropped and then trimmed, so "a,
			// b,,c" writes a, b and c. An empty variable parameter writes nothing and logs
			// nothing.
			var variables = varName.Split(varSep,StringSplitOptions.RemoveEmptyEntries);
			foreach (var variable in variables)
			{
				_engine.SetVariableWithIndirection(variable.Trim(), value);
			}
		}
	}
}
