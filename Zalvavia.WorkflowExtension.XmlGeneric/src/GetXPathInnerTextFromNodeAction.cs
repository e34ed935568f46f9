/*
 * Reads the XmlNode that an enclosing loop stored in the module parameters, evaluates an XPath
 * relative to it, and writes the first match's inner text into a workflow variable, optionally
 * with its qualified and local names. Namespace prefixes are registered on a manager built on the
 * node's owner document before the query runs. Errors while selecting or storing the match are
 * caught inside: they log the XPath and empty the result. Errors in getting the node or setting up
 * namespaces go to the outer handler, which records the message and can add a report finding.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.XmlGeneric
{
    public class GetXPathInnerTextFromNodeAction : IWorkflowExtensionAction
    {
        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            "xml_file",
            "xpath",
            "parse_dtd",
            "save_node_name_to_variable",
            "save_node_localname_to_variable",
            "save_result_to_variable",
            "namespaces",
            "loop_var_name",
            "save_error_to",
            "report_error"
        };

        private readonly IWorkflowEngine _engine;
        private readonly ILogger<GetXPathInnerTextFromNodeAction> _logger;

        public GetXPathInnerTextFromNodeAction(IWorkflowEngine engine, ILogger<GetXPathInnerTextFromNodeAction> logger)
        {
            _engine = engine;
            _logger = logger;
        }

        public string Id => ActionIds.GetXPathInnerTextFromNode.ToString();

        // Grouping in action selection dropdown
        public string Category => "XML";

        // Grouping in action dropdown list
        public string Subject => "Loop context";

        // Human readable name of extension
        public string Name => "Loop context: Get XPath value from XmlNode";

        // check if license is valid. This extension has no own licensing check
        public string LicenseKey => "XML";

        /// <summary>
        /// Nothing is queried unless save_result_to_variable is set. The node and namespace lookups
        /// still run first, so their errors are still recorded.
        /// </summary>
        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            // Get parameters
            // Mandatory
            var xPath = parameters.GetParameterResolved("xpath", false);

            // Optional
            var saveNodeNameToVariable = parameters.GetParameterResolved("save_node_name_to_variable", false).Trim();
            var saveNodeLocalNameToVariable = parameters.GetParameterResolved("save_node_localname_to_variable", false).Trim();
            var saveResultToVariable = parameters.GetParameterResolved("save_result_to_variable", false).Trim();
            var namespacesRaw = parameters.GetParameterResolved("namespaces", false);
            // Read unresolved, with loop_variable as the default. The null-conditional Trim and
            // the check below also map null, empty and whitespace-only values to loop_variable.
            var loopVarName = parameters.GetParameter("loop_var_name", "loop_variable")?.Trim();
            var saveErrorTo = parameters.GetParameterResolved("save_error_to", false);
            var reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, bool.FalseString));

            if (string.IsNullOrEmpty(loopVarName))
            {
                loopVarName = "loop_variable";
            }
            
            try
            {
                // The loop variable holds the object itself, not text. A value that is not an
                // XmlNode makes the cast throw, and a null value throws on OwnerDocument below;
                // both end in the outer catch.
                var xmlNode = (XmlNode)parameters.ModParams.GetParameterRaw(loopVarName);

                var nsmgr = new XmlNamespaceManager(xmlNode.OwnerDocument.NameTable);
                XmlHelper.SetNamespaces(nsmgr, xmlNode.OwnerDocument, namespacesRaw);

                if (!string.IsNullOrEmpty(saveResultToVariable))
                {
                    try
                    {
                        var node = xmlNode.SelectSingleNode(xPath, nsmgr!);
                        if (node != null)
                        {
                            // InnerText joins all descendant text, so <a>x<b>y</b></a> yields
                            // "xy".
                            _engine.SetVariable(saveResultToVariable, node.InnerText);
                            if (!string.IsNullOrEmpty(saveNodeNameToVariable))
                            {
                                // Name keeps the prefix and LocalName drops it: for <ns:item>
                                // these give "ns:item" and "item".
                                _engine.SetVariable(saveNodeNameToVariable, node.Name);
                            }
                            if (!string.IsNullOrEmpty(saveNodeLocalNameToVariable))
                            {
                                _engine.SetVariable(saveNodeLocalNameToVariable, node.LocalName);
                            }
                        }
                        else
                        {
                            // Only the result is cleared when nothing matches; the name variables
                            // keep whatever they held before.
                            _engine.SetVariable(saveResultToVariable, "");
                        }
                    }
                    catch(Exception e)
                    {
                        _logger.LogError(e, "Error evaluating XPath: {xPath}", xPath);
                        _engine.AddTextToVariable(saveErrorTo, e.Message, false);
                        _engine.SetVariable(saveResultToVariable, "");
                    }
                }
            }
            catch (Exception e)
            {
                // Unlike the inner catch, this one leaves the result variable as it was.
                _logger.LogError(e, e.Message);

                _engine.AddTextToVariable(saveErrorTo, e.Message, false);
                if (reportError)
                {
                    // A finding is added only when report_error resolves to true; its default text
                    // is False.
                    _engine.Reporting.AddFinding(action, null, null, "Error getting inner text from XML", false, false, false, e.Message);
                }
            }
        }
    }
}
