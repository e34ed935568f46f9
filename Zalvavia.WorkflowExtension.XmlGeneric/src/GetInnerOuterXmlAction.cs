/*
 * Loads an XML file, selects nodes with an XPath, and passes them to the shared
 * WorkflowExtensionXmlGeneric.GetInnerOuterXml helper, which writes inner or outer XML to a
 * variable or a file, or passes it to invoke. The file is first resolved from a backbone key or
 * path. The document and namespace manager are then both built from the same parsed namespace
 * list. If either of them cannot be built, the action reports, records the error and stops before
 * selecting nodes.
 */
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System.Xml;
using Zalvavia.Workflow.Backbones;

namespace Zalvavia.Workflow.Extension.XmlGeneric
{
    public class GetInnerOuterXmlAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;

        private readonly IBackboneManager _backboneManager;

        private readonly ILogger<GetInnerOuterXmlAction> _logger;

        public IEnumerable<string> Parameters { get; } = new HashSet<string>() { "xml_file", "xpath", "parse_dtd", "report_missing_file", "save_result_to_variable", "save_result_to_file", "namespaces", "add_root_element", "get_innerxml", "save_error_to", "hide_findings", "invoke" };

        public GetInnerOuterXmlAction(IWorkflowEngine engine, IBackboneManager backboneManager, ILogger<GetInnerOuterXmlAction> logger)
        {
            _engine = engine;
            _backboneManager = backboneManager;
            _logger = logger;
        }

        public string Id
        {
            get
            {
                return ActionIds.GetInnerOuterXml.ToString();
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
                return "General";
            }
        }

        public string Name
        {
            get
            {
                return "Get InnerXml/OuterXml";  //your extension name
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
            var xmlfile = parameters.GetParameterResolved("xml_file");
            var xpath = parameters.GetParameterResolved("xpath");
            var parseDTD = _engine.BoolFromString(parameters.GetParameterResolved("parse_dtd", false, bool.FalseString));
            var reportMissingFile = parameters.GetParameterResolved("report_missing_file", false, bool.TrueString);
            var saveAs = parameters.GetParameterResolved("save_result_to_variable").Trim();
            var saveToFile = parameters.GetParameterResolved("save_result_to_file").Trim();

            var namespaces = parameters.GetParameterResolved("namespaces");

            // Both add_root_element and get_innerxml default to true, so by default the helper
            // gets inner XML wrapped in a root element.
            var addRootElement = _engine.BoolFromString(parameters.GetParameterResolved("add_root_element", false, bool.TrueString));
            var getInnerXml = _engine.BoolFromString(parameters.GetParameterResolved("get_innerxml", false, bool.TrueString));

            var hideFindings = _engine.BoolFromString(parameters.GetParameterResolved("hide_findings", false, bool.FalseString));
            var errorTo = parameters.GetParameterResolved("save_error_to");
            var invoke = parameters.GetParameterResolved("invoke").Trim();
            // avoid_output_redirection is not among the names in Parameters. It defaults to false
            // and is passed straight to the helper.
            var avoidOutputRedirection = _engine.BoolFromString(parameters.GetParameterResolved("avoid_output_redirection", false, bool.FalseString));
            
            // An empty report_missing_file counts as true.
            var mustReportMissingFile = string.IsNullOrEmpty(reportMissingFile) || _engine.BoolFromString(reportMissingFile);


            // A missing file is reported only when reporting is on and findings are not hidden. An
            // empty result ends the action.
            xmlfile = _backboneManager.GetIndexFileFromBackboneKeyOrFile(action, xmlfile, mustReportMissingFile && !hideFindings, errorTo);
            if (string.IsNullOrEmpty(xmlfile))
                return;

            // The same parsed namespaces go to both engine calls, so the prefixes in xpath match
            // the manager built for this file.
            var extractedNamespaces = XmlHelper.ExtractNamespacesFromString(namespaces);
            var xmlDoc = _engine.GetXmlDocument(xmlfile, parseDTD, extractedNamespaces);
            var xmlNameSpaceManager = _engine.GetXmlNameSpaceManager(xmlfile, parseDTD, extractedNamespaces);


            // A null document or a null manager is treated as a load failure.
            if (xmlDoc == null || xmlNameSpaceManager == null)
            {
                _logger.LogError("Could not load file: {file}", xmlfile);

                if (mustReportMissingFile && !hideFindings)
                    _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_error_loading_xml_file", "Could not load XML file"), false, false, false, xmlfile);

                // errorTo gets the message even when findings are hidden or missing-file reporting
                // is off.
                _engine.AddTextToVariable(errorTo, "Could not load file:" + xmlfile);
                return;
            }

            // Exceptions from SelectNodes, such as an invalid XPath, are not caught in this
            // method.
            var nodeCollection = xmlDoc.SelectNodes(xpath, xmlNameSpaceManager);
            
            // The fifth argument is fixed to true here. The loop-context multiple-node action
            // passes its concat_results value in that position.
            WorkflowExtensionXmlGeneric.GetInnerOuterXml(action, _engine, nodeCollection!.Cast<XmlNode>(), getInnerXml, true, invoke,
                            saveAs, addRootElement, avoidOutputRedirection, saveToFile);
        }
    }
}
