/*
 * Runs an XPath extraction over each backbone or matching file named by the backbones parameter,
 * handing the query and output to the shared RetrieveXmlData routine. Parameters whose names start
 * with xpath_ are collected into a map that is passed along as relative XPaths. For each file the
 * backbone manager supplies an XPath navigator and a namespace manager; if that fails, the
 * callback returns for that file without extracting. Required inputs are checked once up front,
 * and a missing one records an error and returns before any file is touched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.XmlGeneric
{
    public class RetrieveDataFromXmlBackbonesAction : IWorkflowExtensionAction
    {
        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            "backbones",
            "xpath",
            "regex",
            "parse_dtd",
            "xpath_1",
            "xpath_2",
            "report_missing_file",
            "save_to_file",
            "save_to_variable",
            "namespaces",
            "hide_findings",
            "save_error_to"
        };

        private readonly IWorkflowEngine _engine;
        private readonly IBackboneManager _backboneManager;
        private readonly ILogger<RetrieveDataFromXmlBackbonesAction> _logger;

        public RetrieveDataFromXmlBackbonesAction(IWorkflowEngine engine, IBackboneManager backboneManager, ILogger<RetrieveDataFromXmlBackbonesAction> logger)
        {
            _engine = engine;
            _backboneManager = backboneManager;
            _logger = logger;
        }

        public string Id => ActionIds.RetrieveDataFromXmlBackbones.ToString();

        // Grouping in action selection dropdown
        public string Category => "XML";

        // Grouping in action dropdown list
        public string Subject => "General";

        // Human readable name of extension
        public string Name => "Retrieve data from XML  (Backbones)";

        // check if license is valid. This extension has no own licensing check
        public string LicenseKey => "XML";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            // Mandatory
            var backbones = parameters.GetParameterResolved("backbones", false);
            var xPath = parameters.GetParameterResolved("xpath", false);

            // Optional
            var regex = parameters.GetParameterResolved("regex", false);
            var saveToFile = parameters.GetParameterResolved("save_to_file", false);
            var saveToVariable = parameters.GetParameterResolved("save_to_variable", false).Trim();
            var parseDtd = _engine.BoolFromString(parameters.GetParameterResolved("parse_dtd", false));
            var namespacesString = parameters.GetParameterResolved("namespaces", false);
            var hideFindings = _engine.BoolFromString(parameters.GetParameterResolved("hide_findings", false, bool.FalseString));
            var saveErrorTo = parameters.GetParameterResolved("save_error_to", false);
            var reportMissingFile = parameters.GetParameterResolved("report_missing_file", true, bool.TrueString);
            // An empty report_missing_file counts as true.
            var reportInvalidIndexFile = !string.IsNullOrEmpty(reportMissingFile) ? _engine.BoolFromString(reportMissingFile) : true;
            
            // Here save_to_file is required even when save_to_variable is given.
            if (string.IsNullOrEmpty(backbones) || string.IsNullOrEmpty(xPath) ||
                string.IsNullOrEmpty(saveToFile))
            {
                _logger.LogError("RetrieveDataFromXml_SingleFile: Method called with invalid parameters: File, XPath, or saveToFile not given.");
                _engine.AddTextToVariable(saveErrorTo, "Method called with invalid parameters: File, XPath, or saveToFile not given.", false);
                return;
            }

            // Keys are parameter names that start with xpath_, such as xpath_1 and xpath_2; plain
            // xpath does not match because of the underscore. The map is built once and shared by
            // every file.
            var relativeXPaths = parameters.Names.Where(parameterName => parameterName.StartsWith("xpath_")).ToDictionary(
                parameterName => parameterName,
                parameterName => parameters.GetParameterResolved(parameterName, false));

            _backboneManager.ExecuteForEachBackboneOrMatchingFile(action, backbones, hideFindings, saveErrorTo, true, (file) =>
            {
                // The namespaces string is parsed again for each file, since the call sits inside
                // the callback. Returning here ends only the current callback.
                if (!_backboneManager.TryGetXPathNavigatorAndNamespaceManager(action, file, parseDtd, saveErrorTo, hideFindings, out var indexFileNavigator, out var indexFileNsMgr,
                        XmlHelper.ExtractNamespacesFromString(namespacesString)))
                {
                    return;
                }

                // The false takes the position that the single-file action fills from
                // report_progress. No try surrounds this call, so an exception leaves the
                // callback.
                WorkflowExtensionXmlGeneric.RetrieveXmlData(action, _engine, _logger, indexFileNavigator, indexFileNsMgr, xPath, 
                    saveToFile, saveToVariable, regex, false, relativeXPaths);
            });
        }
    }
}
