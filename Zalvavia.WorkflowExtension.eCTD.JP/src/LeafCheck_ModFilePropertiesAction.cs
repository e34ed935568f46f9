/*
 * Checks that, when two sequence variables of the engine are equal, every selected leaf carrying a
 * modified-file reference has the operation "new". Leaves are selected by the caller's xpath
 * parameter rather than by the backbone's leaf XPath. The modified-file, operation and href XPaths
 * still come from the backbone definitions that GetXPathDefinitions loads into shared static
 * properties, so that call must run first. When the variables differ, the loop only advances
 * progress.
 */
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using Progress = Zalvavia.Workflow.Engine.ExtensionContracts.v1.Progress;

namespace Zalvavia.Workflow.Extension.eCTD.JP
{
    public class LeafCheck_ModFilePropertiesAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly IBackboneManager _backboneManager;
        private readonly ILogger<LeafCheck_ModFilePropertiesAction> _logger;

        public LeafCheck_ModFilePropertiesAction(IWorkflowEngine engine, IBackboneManager backboneManager,
            ILogger<LeafCheck_ModFilePropertiesAction> logger)
        {
            _engine = engine;
            _backboneManager = backboneManager;
            _logger = logger;
        }

        public string Id => ActionIds.LeafCheck_ModFileProperties.ToString();

        public string Category => "eCTD";

        public string Subject => "JP";

        public string Name => "Check properties of referenced modified file";

        public string LicenseKey => "JP";

        /// <summary>
        /// xpath is read without a default value, so the caller must supply an expression that
        /// selects leaf elements.
        /// </summary>
        public IEnumerable<string> Parameters { get; } = new HashSet<string> { "xml_file", "xpath", "backbone_key", "operations", "check_mode", "parse_dtd" };

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            // in parameters
            string xmlFile = parameters.GetParameterResolved("xml_file", escape: false);
            // xpath selecting the leaves to check
            string xPath = parameters.GetParameterResolved("xpath", escape: false);
            string backboneKey = parameters.GetParameterResolved("backbone_key", escape: false, defaultValue: @"jp_1.0");
            bool parseDTD = _engine.BoolFromString(parameters.GetParameterResolved("parse_dtd", escape: false));

            // An empty result ends the action without a finding.
            xmlFile = _backboneManager.GetIndexFileFromBackboneKeyOrFile(action, xmlFile, true);
            if (string.IsNullOrEmpty(xmlFile))
            {
                return;
            }

            XmlDocument xmlDocument = _engine.GetXmlDocument(xmlFile, parseDTD);
            XmlNamespaceManager nameSpaceManager = _engine.GetXmlNameSpaceManager(xmlFile, parseDTD);

            if (nameSpaceManager == null || xmlDocument == null)
            {
                _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rpt_cannot_load_file"), true,
                    findingItems: xmlFile);
                return;
            }

            // get xpath from Backbone profile
            if (WorkflowExtensionEctdJp.GetXPathDefinitions(_engine, backboneKey) == false)
            {
                // The modified-file, operation and href XPaths used below come from this load, so
                // the action stops when it fails.
                _logger.LogError("Error getting Xpath definitions for {0}", backboneKey);
                return;
            }

            // The count and the loop run the same expression against the same document, so Total
            // equals the number of nodes iterated.
            int totalCount = xmlDocument.SelectNodes(xPath, nameSpaceManager).Count;
            int currentCount = 0;

            // Equal values of these two engine variables, compared ordinally and case-sensitively,
            // switch on the operation check inside the loop.
            string sequence = _engine.GetVariable<string>("r_app_sequence");
            string initialSequence = _engine.GetVariable<string>("r_app_sequence_initial");

            foreach (XmlNode leaf in xmlDocument.SelectNodes(xPath, nameSpaceManager))
            {
                string modifiedFile = XmlHelper.ValueFromNode<string>(leaf.SelectSingleNode(WorkflowExtensionEctdJp.XPathModFile, nameSpaceManager));
                if (string.IsNullOrEmpty(modifiedFile))
                {
                    continue;
                }

                // Built before the operation test so that a finding can identify the leaf by ID,
                // href, operation and title.
                string leafDescription = WorkflowExtensionEctdJp.GetLeafDescriptionJp(leaf, nameSpaceManager);

                _engine.SetProgressText(action, new Progress
                {
                    Message = Path.GetFileName(modifiedFile),
                    Current = currentCount++,
                    Total = totalCount
                });


                // check for correct op
                if (sequence.Equals(initialSequence))
                {
                    // A missing operation turns into "" through the fallback and is reported, as
                    // is any value other than lower-case "new".
                    if (!XmlHelper.ValueFromNode<string>(leaf.SelectSingleNode(WorkflowExtensionEctdJp.XPathOperation, nameSpaceManager), "").Equals("new"))
                    {
                        _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_op_in_initial_must_be_new"), true, findingItems: leafDescription);
                    }
                }
            }
        }
    }
}
