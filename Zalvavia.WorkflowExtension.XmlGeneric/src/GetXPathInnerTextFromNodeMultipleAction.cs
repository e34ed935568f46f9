/*
 * Evaluates an XPath against the XmlNode that an enclosing loop stored under the loop variable,
 * and walks every match in document order. For each match it overwrites the result variable with
 * the node's inner text, and optionally its names. If an item to invoke is given, it then runs
 * that item through the engine listener, so the item sees the current match's values. Unless
 * output redirection is turned off, r_invoke_item_context_activity holds the calling activity's
 * Guid while the item runs and is cleared afterwards. Errors while storing a match's values are
 * caught per match. An error from node lookup, namespace setup, the query or an invoked item goes
 * to the outer handler.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.XmlGeneric
{
    public class GetXPathInnerTextFromNodeMultipleAction : IWorkflowExtensionAction
    {
        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            "xpath",
            "save_node_name_to_variable",
            "save_node_localname_to_variable",
            "save_result_to_variable",
            "namespaces",
            "loop_var_name",
            "save_error_to",
            "report_error",
            "invoke"
        };

        private readonly IWorkflowEngine _engine;
        private readonly ILogger<GetXPathInnerTextFromNodeMultipleAction> _logger;

        public GetXPathInnerTextFromNodeMultipleAction(IWorkflowEngine engine, ILogger<GetXPathInnerTextFromNodeMultipleAction> logger)
        {
            _engine = engine;
            _logger = logger;
        }

        public string Id => ActionIds.GetXPathInnerTextFromNodeMultiple.ToString();

        // Grouping in action selection dropdown
        public string Category => "XML";

        // Grouping in action dropdown list
        public string Subject => "Loop context";

        // Human readable name of extension
        public string Name => "Loop context: Get XPath value from XmlNode (multiple)";

        // check if license is valid. This extension has no own licensing check
        public string LicenseKey => "XML";

        /// <summary>
        /// With neither save_result_to_variable nor invoke set, the matches are walked without any
        /// effect.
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
            var loopVarName = parameters.GetParameter("loop_var_name", "loop_variable")?.Trim();
            var saveErrorTo = parameters.GetParameterResolved("save_error_to", false);
            var reportError = _engine.BoolFromString(parameters.GetParameterResolved("report_error", false, bool.FalseString));
            
            var invokeItem = parameters.GetParameterResolved("invoke", false).Trim();
            // Defaults to false, so the context variable is set around each invoked run unless
            // this resolves to true.
            var avoidOutputRedirection = _engine.BoolFromString(parameters.GetParameterResolved("avoid_output_redirection", false, bool.FalseString));

            if (string.IsNullOrEmpty(loopVarName))
            {
                loopVarName = "loop_variable";
            }
            
            try
            {
                var xmlNode = (XmlNode)parameters.ModParams.GetParameterRaw(loopVarName);

                var nsmgr = new XmlNamespaceManager(xmlNode.OwnerDocument.NameTable);
                XmlHelper.SetNamespaces(nsmgr, xmlNode.OwnerDocument, namespacesRaw);

                // SelectNodes returns matches in document order and throws an XPathException for
                // an expression that is not a node-set. An empty result skips the loop, so the
                // result variable keeps its earlier value and nothing is invoked.
                var nodeList = xmlNode.SelectNodes(xPath, nsmgr);
                // The same variables are overwritten for each match. With three matches holding a,
                // b and c, the invoked runs see a, b and c in turn, and the result ends as c.
                foreach (XmlNode? node in nodeList!)
                {
                    if (!string.IsNullOrEmpty(saveResultToVariable))
                    {
                        try
                        {
                            if (node != null)
                            {
                                _engine.SetVariable(saveResultToVariable, node.InnerText);
                                if (!string.IsNullOrEmpty(saveNodeNameToVariable))
                                {
                                    _engine.SetVariable(saveNodeNameToVariable, node.Name);
                                }
                                if (!string.IsNullOrEmpty(saveNodeLocalNameToVariable))
                                {
                                    _engine.SetVariable(saveNodeLocalNameToVariable, node.LocalName);
                                }
                            }
                            else
                            {
                                _engine.SetVariable(saveResultToVariable, "");
                            }
                        }
                        catch(Exception e)
                        {
                            _logger.LogError(e, "Error evaluating XPath: {xPath}", xPath);
                            _engine.AddTextToVariable(saveErrorTo, e.Message, false);
                            // The invoke step below still runs for this match and sees the empty
                            // result.
                            _engine.SetVariable(saveResultToVariable, "");
                        }
                    }
                    if (!string.IsNullOrEmpty(invokeItem))
                    {
                        var engineListener = _engine.GetEngineListener();

                        if (!avoidOutputRedirection)
                        {
                            // The Guid is held only for the span of each RunItem call.
                            _engine.SetVariable("r_invoke_item_context_activity",
                                action.Activity.Guid);
                        }

                        engineListener.RunItem(invokeItem);

                        if (!avoidOutputRedirection)
                        {
                            // If RunItem throws, control goes straight to the outer catch. This
                            // reset is then skipped and the remaining matches are not processed.
                            _engine.SetVariable("r_invoke_item_context_activity", "");
                        }
                    }
                }
            }
            catch (Exception e)
            {
                // The loop stops at the first error that reaches this catch.
                _logger.LogError(e, e.Message);

                _engine.AddTextToVariable(saveErrorTo, e.Message, false);
                if (reportError)
                {
                    _engine.Reporting.AddFinding(action, null, null, "Error getting inner text from XML", false, false, false, e.Message);
                }
            }
        }
    }
}
