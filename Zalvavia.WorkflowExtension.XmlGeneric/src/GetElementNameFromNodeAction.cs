/*
 * Reads an XmlNode stored under a loop variable name and writes its element name to a workflow
 * variable. The name is either qualified or local. Errors are logged and appended to the error
 * variable, and a finding is added only when report_error is true.
 */
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System.Xml;

namespace Zalvavia.Workflow.Extension.XmlGeneric
{
    public class GetElementNameFromNodeAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;

        private readonly ILogger<GetElementNameFromNodeAction> _logger;

        public IEnumerable<string> Parameters { get; } = new HashSet<string>() { "save_result_to_variable", "with_namespace_prefix", "loop_var_name", "save_error_to", "report_error" };

        public GetElementNameFromNodeAction(IWorkflowEngine engine, ILogger<GetElementNameFromNodeAction> logger)
        {
            _engine = engine;
            _logger = logger;
        }

        public string Id
        {
            get
            {
                return ActionIds.GetElementNameFromNode.ToString();
            }
        }

        public string Category
        {
            get
            {
                return "XML";
            }
        }

        public string Subject
        {
            get
            {
                return "Loop context";
            }
        }

        public string Name
        {
            get
            {
                return "Loop context: Get Element Name from XmlNode";  //your extension name
            }
        }

        public string LicenseKey
        {
            get
            {
                return "XML";
            }
        }

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            var saveTo = parameters.GetParameterResolved("save_result_to_variable").Trim();
            // When true, Name keeps the prefix, for example "ns:item". The default of false uses
            // LocalName, which gives "item".
            var withNamespacePrefix = _engine.BoolFromString(parameters.GetParameterResolved("with_namespace_prefix", false, bool.FalseString));
            var loopVarName = parameters.GetParameter("loop_var_name", "loop_variable")?.Trim();
            var errorTo = parameters.GetParameterResolved("save_error_to");
            var reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, bool.FalseString));

            // A loop variable name that is blank after Trim falls back to "loop_variable".
            if (string.IsNullOrEmpty(loopVarName)) loopVarName = "loop_variable";

            try
            {
                // If the stored value is not an XmlNode, the cast throws and the catch block
                // handles it.
                var element = (XmlNode?)parameters.ModParams.GetParameterRaw(loopVarName);

                // If no node is stored, null is passed to SetVariable. The attribute action passes
                // an empty string in that case.
                if (!string.IsNullOrEmpty(saveTo))
                    _engine.SetVariable(saveTo, withNamespacePrefix ? element?.Name : element?.LocalName);
            }
            catch (Exception e)
            {
                // The error text is the exception message alone, with no prefix added.
                _logger.LogError(e, e.Message);
                _engine.AddTextToVariable(errorTo, e.Message);
                if (reportError)
                {
                    _engine.Reporting.AddFinding(action, null, null, "Error getting element name from node", false, false, false, e.Message);
                }
            }
            

        }
    }
}
