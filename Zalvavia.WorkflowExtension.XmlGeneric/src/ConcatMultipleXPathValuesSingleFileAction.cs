/*
 * Finds a single XML file, opens an XPath navigator for it, and hands a list of XPath expressions
 * to the shared WorkflowExtensionXmlGeneric.ConcatXPathValues helper, which concatenates the
 * values and stores the result. Execute first reads every parameter. It then turns the backbone
 * key or path into a file, builds the navigator and namespace manager, and only then concatenates.
 * If finding the file or building the navigator fails, the method returns early. Any reporting or
 * error text for those failures is left to the backbone manager calls, which receive the hide and
 * error-variable settings.
 */
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System.Xml;
using System.Xml.XPath;

namespace Zalvavia.Workflow.Extension.XmlGeneric
{
    public class ConcatMultipleXPathValuesSingleFileAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly IBackboneManager _backboneManager;


        /// <summary>
        /// The HashSet keeps the declared parameter names distinct. Only these names are read in
        /// Execute.
        /// </summary>
        public IEnumerable<string> Parameters { get; } = new HashSet<string>() { "xml_file", "xpaths", "separator_xpath_results", "separator_for_combined_results", "report_duplicates", "save_result_to", "hide_findings", "save_error_to", "namespaces", "report_missing_file" };

        public ConcatMultipleXPathValuesSingleFileAction(IWorkflowEngine engine, IBackboneManager backboneManager)
        {
            _engine = engine;
            _backboneManager = backboneManager;
        }

        public string Id
        {
            get
            {
                return ActionIds.ConcatMultipleXPathValuesSingleFile.ToString();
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
                return "Concatenate XPath values (single file)";  //your extension name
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


            var xmlFile = parameters.GetParameterResolved("xml_file");
            var xpaths = parameters.GetParameterResolved("xpaths");
            var sepDocNode = parameters.GetParameterResolved("separator_xpath_results");
            var sepFinalString = parameters.GetParameterResolved("separator_for_combined_results");
            // The third argument, bool.FalseString, is the fallback, so duplicate reporting stays
            // off unless it is asked for.
            var reportDupl = _engine.BoolFromString(parameters.GetParameterResolved("report_duplicates", false, bool.FalseString));
            var saveTo = parameters.GetParameterResolved("save_result_to").Trim();

            var namespaces = parameters.GetParameterResolved("namespaces");

            var hideFindings = _engine.BoolFromString(parameters.GetParameterResolved("hide_findings", false, bool.FalseString));
            var errorTo = parameters.GetParameterResolved("save_error_to");

            var reportMissing = parameters.GetParameterResolved("report_missing_file", false, bool.TrueString);
            // An empty report_missing_file counts as true, so a missing file is reported unless
            // BoolFromString reads the value as false.
            var mustReportMissingFile = string.IsNullOrEmpty(reportMissing) || _engine.BoolFromString(reportMissing);

            // A missing file is reported only when reporting is wanted and findings are not
            // hidden. The resolved path replaces the raw parameter, and an empty result ends the
            // action here.
            xmlFile = _backboneManager.GetIndexFileFromBackboneKeyOrFile(action, xmlFile, mustReportMissingFile && !hideFindings, errorTo);
            if (string.IsNullOrEmpty(xmlFile))
                return;

            XPathNavigator? nav;
            XmlNamespaceManager? nmsManager;

            // The namespaces string is parsed into prefix mappings before the navigator is built,
            // so prefixed XPaths can resolve against this file.
            if (!_backboneManager.TryGetXPathNavigatorAndNamespaceManager(action, xmlFile, true, errorTo,
                                                                         hideFindings, out nav, out nmsManager,
                                                                         XmlHelper.ExtractNamespacesFromString(namespaces)))
                return;

            // The xpaths value is split on ';' with no trimming. For example, "a/b; c" gives "a/b"
            // and " c", and an empty value gives one empty expression.
            WorkflowExtensionXmlGeneric.ConcatXPathValues(action,
                                                                               _engine, nav, nmsManager, xpaths.Split(';'),
                                                                               sepDocNode, sepFinalString, reportDupl,
                                                                               saveTo, hideFindings, errorTo);



        }
    }
}
