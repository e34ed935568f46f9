/*
 * Runs the shared RetrieveXmlData routine on one XML file, named either directly or through a
 * backbone key that the backbone manager resolves to an index file. The steps run in a fixed
 * order: validate required inputs, collect xpath_ parameters, resolve the file, open a navigator
 * with namespaces, then extract. Each step before extraction returns on failure without further
 * output from this method. Only the extraction is wrapped in a try. Its catch logs the error, adds
 * a finding unless hide_findings is set, and passes the message to the error variable.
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
    public class RetrieveDataFromXmlSingleFileAction : IWorkflowExtensionAction
    {
        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            "xml_file",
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
            "save_error_to",
            "report_progress"
        };

        private readonly IWorkflowEngine _engine;
        private readonly IBackboneManager _backboneManager;
        private readonly ILogger<RetrieveDataFromXmlSingleFileAction> _logger;

        public RetrieveDataFromXmlSingleFileAction(IWorkflowEngine engine, IBackboneManager backboneManager, ILogger<RetrieveDataFromXmlSingleFileAction> logger)
        {
            _engine = engine;
            _backboneManager = backboneManager;
            _logger = logger;
        }

        public string Id => ActionIds.RetrieveDataFromXmlSingleFile.ToString();

        // Grouping in action selection dropdown
        public string Category => "XML";

        // Grouping in action dropdown list
        public string Subject => "General";

        // Human readable name of extension
        public string Name => "Retrieve data from XML (single file)";

        // check if license is valid. This extension has no own licensing check
        public string LicenseKey => "XML";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            // Mandatory
            var xmlFile = parameters.GetParameterResolved("xml_file", false);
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
            var reportProgress = _engine.BoolFromString(parameters.GetParameterResolved("report_progress", false, bool.FalseString));
            // An empty report_missing_file counts as true.
            var reportInvalidIndexFile = !string.IsNullOrEmpty(reportMissingFile) ? _engine.BoolFromString(reportMissingFile) : true;
            
            // Either output target is enough here, so a call with only save_to_variable set
            // passes.
            if (string.IsNullOrEmpty(xmlFile) || string.IsNullOrEmpty(xPath) ||
                (string.IsNullOrEmpty(saveToFile) && string.IsNullOrEmpty(saveToVariable)))
            {
                _engine.AddTextToVariable(saveErrorTo, "Method called with invalid parameters: xml_file, xpath, or save_to_file/save_to_variable not given.", false);
                _logger.LogError("Method called with invalid parameters: xml_file, xpath, or save_to_file/save_to_variable not given.");
                return;
            }

            // Every parameter starting with xpath_ becomes an entry keyed by its name and is
            // passed on as a relative XPath.
            var relativeXPaths = parameters.Names.Where(parameterName => parameterName.StartsWith("xpath_")).ToDictionary(
                parameterName => parameterName,
                parameterName => parameters.GetParameterResolved(parameterName, false));

            // hide_findings is inverted before being passed. The returned path replaces the given
            // key or file name, and an empty result ends the action.
            xmlFile = _backboneManager.GetIndexFileFromBackboneKeyOrFile(action, xmlFile, !hideFindings, saveErrorTo);
            if (string.IsNullOrEmpty(xmlFile))
            {
                return;
            }

            // A false return ends the action without further output from this method.
            if (!_backboneManager.TryGetXPathNavigatorAndNamespaceManager(action, xmlFile, parseDtd, saveErrorTo, hideFindings, out var indexFileNavigator, out var indexFileNsMgr,
                    XmlHelper.ExtractNamespacesFromString(namespacesString)))
            {
                return;
            }

            try
            {
                // Only this extraction is covered by the try; the earlier steps rely on their own
                // return values.
                WorkflowExtensionXmlGeneric.RetrieveXmlData(action, _engine, _logger, indexFileNavigator, indexFileNsMgr, xPath, 
                    saveToFile, saveToVariable, regex, reportProgress, relativeXPaths);
            }
            catch (Exception e)
            {
                _logger.LogError(e, e.Message);
                if (!hideFindings)
                {
                    // A finding is added unless hide_findings is set, while the error variable
                    // below receives the message in both cases.
                    _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rule_error_processing"), true, false, false, e.Message );
                }

                _engine.AddTextToVariable(saveErrorTo, e.Message, false);
            }
        }
    }
}
