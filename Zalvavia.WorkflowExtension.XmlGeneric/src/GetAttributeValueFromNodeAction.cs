/*
 * Reads an XmlNode stored under a loop variable name and writes the value of one named attribute
 * to a workflow variable. A failure inside the lookup is logged and its message is appended to the
 * error variable. A finding is added only when report_error is true, which defaults to false.
 */
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System.Xml;

namespace Zalvavia.Workflow.Extension.XmlGeneric
{
    public class GetAttributeValueFromNodeAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;

        private readonly ILogger<GetAttributeValueFromNodeAction> _logger;

        public IEnumerable<string> Parameters { get; } = new HashSet<string>() { "attribute_name", "save_result_to_variable", "loop_var_name", "save_error_to", "report_error" };

        public GetAttributeValueFromNodeAction(IWorkflowEngine engine, ILogger<GetAttributeValueFromNodeAction> logger)
        {
            _engine = engine;
            _logger = logger;
        }

        public string Id
        {
            get
            {
                return ActionIds.GetAttributeValueFromNode.ToString();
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
                return "Loop context: Get Attribute value from XmlNode";  //your extension name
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
            var attributeName = parameters.GetParameterResolved("attribute_name").Trim();
            var saveTo = parameters.GetParameterResolved("save_result_to_variable").Trim();
            // Unlike the other parameters, the loop variable name is read with GetParameter and
            // not with GetParameterResolved.
            var loopVarName = parameters.GetParameter("loop_var_name", "loop_variable")?.Trim();
            var errorTo = parameters.GetParameterResolved("save_error_to");
            var reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, bool.FalseString));


            // After trimming, a missing or blank name falls back to "loop_variable".
            if (string.IsNullOrEmpty(loopVarName)) loopVarName = "loop_variable";

            try
            {
                // The hard cast throws InvalidCastException if the stored value is not an XmlNode,
                // and the catch below handles it. A null value stays null.
                var element = (XmlNode?)parameters.ModParams.GetParameterRaw(loopVarName);

                // Nothing is written unless both names are given. A missing node, a node without
                // attributes, or an absent attribute all store an empty string.
                if (!string.IsNullOrEmpty(saveTo) && !string.IsNullOrEmpty(attributeName))
                    _engine.SetVariable(saveTo, element?.Attributes?[attributeName]?.Value ?? string.Empty);
            }
            catch (Exception e)
            {
                // Every caught exception is logged and appended to errorTo, whether or not a
                // finding is reported.
                _logger.LogError(e, e.Message);
                _engine.AddTextToVariable(errorTo, e.Message);

                if (reportError)
                {
                    _engine.Reporting.AddFinding(action, null, null, "Error getting attribute value", false, false, false, e.Message);
                }
            }
            

        }
    }
}
