/*
 * Reports leaves of an eCTD JP index XML whose modified-file reference points to a file that is
 * not on disk. Execute resolves and loads the index file and loads the backbone XPath definitions
 * into the shared static properties of WorkflowExtensionEctdJp. It then walks every leaf. Leaves
 * without a modified-file value are ignored, and an optional operations list narrows the check to
 * leaves whose operation is listed. Each missing file adds one finding that shows both the
 * modified reference and the leaf's href.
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
    public class LeafCheck_ModFileExistenceAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly IBackboneManager _backboneManager;

        private readonly ILogger<LeafCheck_ModFileExistenceAction> _logger;

        public LeafCheck_ModFileExistenceAction(IWorkflowEngine engine, IBackboneManager backboneManager,
            ILogger<LeafCheck_ModFileExistenceAction> logger)
        {
            _engine = engine;
            _backboneManager = backboneManager;
            _logger = logger;
        }

        public string Id => ActionIds.LeafCheck_ModFileExistence.ToString();

        public string Category => "eCTD";

        public string Subject => "JP";

        public string Name => "Check if referenced modified files exist";

        public string LicenseKey => "JP";

        /// <summary>
        /// Parameter names the engine may supply; operations filters leaves by their operation
        /// value.
        /// </summary>
        public IEnumerable<string> Parameters { get; } = new HashSet<string> { "xml_file", "backbone_key", "operations", "force_id_reference", "parse_dtd" };

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            // in parameters
            string xmlFile = parameters.GetParameterResolved("xml_file", escape: false);
            string backboneKey = parameters.GetParameterResolved("backbone_key", escape: false, defaultValue: @"jp_1.0");
            List<string> operations = new List<string>();
            // The value is split on commas and trimmed, so "new, replace" yields "replace"; an empty
            // parameter gives no entry, so every leaf is checked.
            operations.AddRange(parameters.GetParameterResolved("operations", escape: false).Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));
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
                // Without the XPath definitions the leaf loop cannot run, so the failure is only
                // logged and the action stops.
                _logger.LogError("Error getting Xpath definitions for {0}", backboneKey);
                return;
            }

            int totalCount = xmlDocument.SelectNodes(WorkflowExtensionEctdJp.XPathLeaf, nameSpaceManager).Count;
            // The counter advances for every leaf with a modified-file value, including leaves the
            // operations filter drops later, while Total counts all leaves.
            int currentCount = 0;

            foreach (XmlNode leaf in xmlDocument.SelectNodes(WorkflowExtensionEctdJp.XPathLeaf, nameSpaceManager))
            {
                string modifiedFile = XmlHelper.ValueFromNode<string>(leaf.SelectSingleNode(WorkflowExtensionEctdJp.XPathModFile, nameSpaceManager));
                if (string.IsNullOrEmpty(modifiedFile))
                {
                    continue;
                }

                string href = XmlHelper.ValueFromNode<string>(leaf.SelectSingleNode(WorkflowExtensionEctdJp.XPathHref, nameSpaceManager));
                _engine.SetProgressText(action, new Progress
                {
                    Message = href,
                    Current = currentCount++,
                    Total = totalCount
                });

                //filter operations
                if (operations.Count != 0)
                {
                    // The "XXX" argument stands in for a missing operation value, so such a leaf
                    // is skipped unless "XXX" is listed. Matching is exact and case-sensitive, so
                    // "Replace" does not match "replace".
                    if (!operations.Contains(XmlHelper.ValueFromNode<string>(leaf.SelectSingleNode(WorkflowExtensionEctdJp.XPathOperation, nameSpaceManager), "XXX")))
                    {
                        continue;
                    }
                }

                // The modified reference is resolved against the index file's folder by
                // BuildFullPath before File.Exists tests it.
                if (!File.Exists(_backboneManager.BuildFullPath(Path.GetDirectoryName(xmlFile)!, modifiedFile, true)))
                {
                    // The finding text shows both references, for example "modified:
                    // ../0000/m1/a.pdf (xlink:href:m1/a.pdf)".
                    _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_ref_file_not_found"), true, false, false,
                        "modified: " + modifiedFile + " (xlink:href:" + href + ")");
                }
            }
        }
    }
}
