/*
 * Takes an XmlNode from a loop variable, selects nodes beneath it with a relative XPath, and
 * passes them to WorkflowExtensionXmlGeneric.GetInnerOuterXml to produce inner or outer XML.
 * Namespace prefixes come from the node's owning document and the namespaces string. Every failure
 * in the try block is caught: it is logged, appended to save_error_to, and reported only when
 * report_error is true.
 */
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System.Xml;

namespace Zalvavia.Workflow.Extension.XmlGeneric
{
    public class GetInnerOuterXmlFromMultipleNodesAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;

        private readonly ILogger<GetInnerOuterXmlFromMultipleNodesAction> _logger;

        public IEnumerable<string> Parameters { get; } = new HashSet<string>() { "save_result_to_variable", "save_result_to_file", "add_root_element", "get_innerxml", "loop_var_name", "save_error_to", "report_error", "xpath", "invoke", "namespaces", "concat_results" };

        public GetInnerOuterXmlFromMultipleNodesAction(IWorkflowEngine engine, ILogger<GetInnerOuterXmlFromMultipleNodesAction> logger)
        {
            _engine = engine;
            _logger = logger;
        }

        public string Id
        {
            get
            {
                return ActionIds.GetInnerOuterXmlFromMultipleNodes.ToString();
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
                return "Loop context: Get InnerXml/OuterXml from XmlNode (multiple)";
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
            var addRootElement = _engine.BoolFromString(parameters.GetParameterResolved("add_root_element", false, bool.TrueString));
            var getInnerXml = _engine.BoolFromString(parameters.GetParameterResolved("get_innerxml", false, bool.TrueString));
            var loopVarName = parameters.GetParameter("loop_var_name", "loop_variable")?.Trim();
            var errorTo = parameters.GetParameterResolved("save_error_to");
            var reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, bool.FalseString));
            var xpath = parameters.GetParameterResolved("xpath");
            // Unlike the single-file action, invoke is not trimmed here.
            var invoke = parameters.GetParameterResolved("invoke");
            var namespaces = parameters.GetParameterResolved("namespaces");
            // concat_results defaults to false. In the same argument position, the single-file
            // action always passes true.
            var concatResults = _engine.BoolFromString(parameters.GetParameterResolved("concat_results", false, bool.FalseString));
            var avoidOutputRedirection = _engine.BoolFromString(parameters.GetParameterResolved("avoid_output_redirection", false, bool.FalseString));

            // A blank loop variable name falls back to "loop_variable".
            if (string.IsNullOrEmpty(loopVarName)) loopVarName = "loop_variable";

            try
            {
                var element = (XmlNode?)parameters.ModParams.GetParameterRaw(loopVarName);


                // The manager is built on the owning document's NameTable. A null node, or a node
                // whose OwnerDocument is null such as an XmlDocument itself, throws here and is
                // handled by the catch.
                var xnm = new XmlNamespaceManager(element!.OwnerDocument!.NameTable);
                // XmlHelper.SetNamespaces fills xnm using the owning document and the namespaces
                // string, so prefixes in xpath can resolve.
                XmlHelper.SetNamespaces(xnm, element.OwnerDocument, namespaces);

                // The XPath is evaluated relative to the loop node. For example, "item" selects
                // its child elements, while "//item" searches the whole document.
                var nodeCollection = element.SelectNodes(xpath, xnm);

                WorkflowExtensionXmlGeneric.GetInnerOuterXml(action, _engine, nodeCollection!.Cast<XmlNode>(), getInnerXml, concatResults, invoke,
                    saveAs, addRootElement, avoidOutputRedirection, saveToFile);


            }
            catch (Exception e)
            {
                // The message is logged and appended to errorTo before the optional finding is
                // added.
                _logger.LogError(e, e.Message);
                _engine.AddTextToVariable(errorTo, e.Message);

                if (reportError)
                {
                    _engine.Reporting.AddFinding(action, null, null, "Error getting XML from node", false, false, false, e.Message);
                }
            }
            

        }
    }
}
