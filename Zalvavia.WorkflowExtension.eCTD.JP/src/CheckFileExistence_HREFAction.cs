/*
 * Reports each leaf of an eCTD index XML whose xlink:href target file is absent. Execute resolves
 * the index file through the backbone manager and loads it with a namespace manager. It then
 * fetches the XPath definitions for the backbone key and walks every leaf not marked for deletion.
 * Each href is resolved against the index file's folder. The leaf, operation and href XPaths are
 * read only after GetXPathDefinitions returns true.
 */
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;

namespace Zalvavia.Workflow.Extension.eCTD.JP
{
    public class CheckFileExistence_HREFAction : IWorkflowExtensionAction
    {
        /// <summary>
        /// These are the parameter names Execute reads; parse_dtd goes through the engine's
        /// BoolFromString.
        /// </summary>
        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            "xml_file",
            "backbone_key",
            "parse_dtd"
        };

        private readonly IWorkflowEngine _engine;
        private readonly IBackboneManager _backboneManager;
        private readonly ILogger<CheckFileExistence_HREFAction> _logger;

        public CheckFileExistence_HREFAction(IWorkflowEngine engine, IBackboneManager backboneManager, ILogger<CheckFileExistence_HREFAction> logger)
        {
            _engine = engine;
            _backboneManager = backboneManager;
            _logger = logger;
        }

        #region properties

        public string Id => ActionIds.CheckFileExistence_HREF.ToString();
        public string Category => "eCTD";
        public string Subject => "JP";
        public string Name => "Check xlink:href file existence";
        public string LicenseKey => "JP";

        #endregion properties

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            string strIndexFile = parameters.GetParameterResolved("xml_file");
            // An unset backbone_key falls back to "jp_1.0", which picks the XPath definitions used
            // below.
            string strBackbone = parameters.GetParameterResolved("backbone_key", escape: false, defaultValue: "jp_1.0");
            bool blnParseDTD = _engine.BoolFromString(parameters.GetParameterResolved("parse_dtd"));
            // An empty resolved path ends the action without any finding.
            strIndexFile = _backboneManager.GetIndexFileFromBackboneKeyOrFile(action, strIndexFile, true);
            if (string.IsNullOrEmpty(strIndexFile))
                return;

            XmlDocument xmldocIndex = _engine.GetXmlDocument(strIndexFile, parseDtd: blnParseDTD);
            XmlNamespaceManager nsmgr = _engine.GetXmlNameSpaceManager(strIndexFile, blnParseDTD);

            // A failure to load either object gives one cannot-load finding and stops, so the code
            // below can use both.
            if (xmldocIndex == null || nsmgr == null)
            {
                _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rpt_cannot_load_file"), true, false, false, strIndexFile);
                return;
            }

            if (!WorkflowExtensionEctdJp.GetXPathDefinitions(_engine, strBackbone))
            {
                _logger.LogError("Error getting Xpath definitions for {0}", strBackbone);
                return;
            }

            // Keeps the text up to and including the last separator, so "C:\sub\index.xml" gives
            // "C:\sub\". With no separator, LastIndexOf is -1 and the directory is "".
            string directory = strIndexFile.Substring(0, strIndexFile.LastIndexOf(Path.DirectorySeparatorChar) + 1);

            XmlNodeList nodes = xmldocIndex?.SelectNodes(WorkflowExtensionEctdJp.XPathLeaf, nsmgr);

            foreach (XmlNode node in nodes)
            {
                // A missing operation node yields "", and the case-sensitive comparison then lets
                // that leaf be checked.
                string operation = XmlHelper.ValueFromNode(node.SelectSingleNode(WorkflowExtensionEctdJp.XPathOperation, nsmgr), "");
                if (!operation.Equals("delete"))
                {
                    string title = XmlHelper.GetLeafDescription(node, nsmgr);
                    string href = XmlHelper.GetXmlValue(node, WorkflowExtensionEctdJp.XPathHref, nsmgr, "");
                    // An empty href is passed to FileExists unexpanded.
                    if (!string.IsNullOrEmpty(href))
                        href = _backboneManager.BuildFullPath(directory, href, true);

                    //Execution of the main functionality
                    //process files of the descending nodes
                    if (!_backboneManager.FileExists(href))
                        _engine.Reporting.AddFinding(action, null, null, strIndexFile, false, false, false, title);
                }
            }
        }
    }
}
