/*
 * Takes one XmlNode from a loop variable and passes it, alone, to
 * WorkflowExtensionXmlGeneric.GetInnerOuterXml, which writes its inner or outer XML to a variable
 * or a file. This action has fixed settings: results concatenated, no invoke, and
 * avoid_output_redirection set to true. Exceptions are logged and appended to the error variable,
 * and a finding is added only when report_error is true.
 */
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System.Xml;

namespace Zalvavia.Workflow.Extension.XmlGeneric
{
    public class GetInnerOuterXmlFromNodeAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;

        private readonly ILogger<GetInnerOuterXmlFromNodeAction> _logger;

        public IEnumerable<string> Parameters { get; } = new HashSet<string>() { "save_result_to_variable", "save_result_to_file", "add_root_element", "get_innerxml", "loop_var_name", "save_error_to", "report_error" };

        public GetInnerOuterXmlFromNodeAction(IWorkflowEngine engine, ILogger<GetInnerOuterXmlFromNodeAction> logger)
        {
            _engine = engine;
            _logger = logger;
        }

        public string Id
        {
            get
            {
                return ActionIds.GetInnerOuterXmlFromNode.ToString();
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
                return "Loop context: Get InnerXml/OuterXml from XmlNode";  //your extension name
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
            var saveAs = parameters.GetParameterResolved("save_result_to_variable").Trim();
            var saveToFile = parameters.GetParameterResolved("save_result_to_file").Trim();
            // add_root_element and get_innerxml both default to true when they are not supplied.
            var addRootElement = _engine.BoolFromString(parameters.GetParameterResolved("add_root_element", false, bool.TrueString));
            var getInnerXml = _engine.BoolFromString(parameters.GetParameterResolved("get_innerxml", false, bool.TrueString));
            var loopVarName = parameters.GetParameter("loop_var_name", "loop_variable")?.Trim();
            var errorTo = parameters.GetParameterResolved("save_error_to");
            var reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, bool.FalseString));

            // A blank or missing loop variable name falls back to "loop_variable".
            if (string.IsNullOrEmpty(loopVarName)) loopVarName = "loop_variable";

            try
            {
                // A stored value that is not an XmlNode makes this cast throw, and the catch below
                // handles it.
                var element = (XmlNode?)parameters.ModParams.GetParameterRaw(loopVarName);

                // The ! operator only quiets the nullable warning, so a missing node is still put
                // into the array as null. The arguments true, null and true fix concatenation, no
                // invoke, and avoided output redirection.
                WorkflowExtensionXmlGeneric.GetInnerOuterXml(action, _engine, new XmlNode[] { element! }, getInnerXml, true, null,
                    saveAs, addRootElement, true, saveToFile);
            }
            catch (Exception e)
            {
                // Logging comes first, then the message is appended to errorTo, then the optional
                // finding is added.
                _logger.LogError(e, e.Message);
                _engine.AddTextToVariable(errorTo, e.Message);

                if (reportError)
                {
                    _engine.Reporting.AddFinding(action, null, null, "Error getting outer XML from node", false, false, false, e.Message);
                }
            }
            

        }
    }
}
