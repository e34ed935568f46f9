/*
 * Measures the referenced path of each leaf in an eCTD JP index XML against three optional limits:
 * total path length, the length of each folder name, and the length of the file name. Each leaf's
 * href is joined to the engine's sequence path, optionally shortened by removing a configured
 * text, and split on the directory separator. Each exceeded limit adds its own finding, and every
 * over-long folder adds a separate one. The backbone XPath definitions must be loaded first, since
 * the leaf and href XPaths are read from shared static properties.
 */
using System;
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
    public class LeafCheck_PathLengthAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly IBackboneManager _backboneManager;
        private readonly ILogger<LeafCheck_PathLengthAction> _logger;

        public LeafCheck_PathLengthAction(IWorkflowEngine engine, IBackboneManager backboneManager,
            ILogger<LeafCheck_PathLengthAction> logger)
        {
            _engine = engine;
            _backboneManager = backboneManager;
            _logger = logger;
        }

        public IEnumerable<string> Parameters { get; } = new HashSet<string> { "xml_file", "backbone_key", "max_value_path", "max_value_folder", "max_value_file", "start_counting_after", "parse_dtd" };

        public string Id => ActionIds.LeafCheck_PathLength.ToString();

        public string Category => "eCTD";

        public string Subject => "JP";

        public string Name => "Check xlink:href length in leaves";

        public string LicenseKey => "JP";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            // in parameters
            string xmlFile = parameters.GetParameterResolved("xml_file", escape: false);
            string startCountingAfter = parameters.GetParameterResolved("start_counting_after", escape: false);
            string backboneKey = parameters.GetParameterResolved("backbone_key", escape: false, defaultValue: @"jp_1.0");
            bool parseDTD = _engine.BoolFromString(parameters.GetParameterResolved("parse_dtd", escape: false));
            // A missing or non-numeric limit leaves 0, which still enables its check and flags
            // every non-empty path; only a negative value such as -1 turns a check off.
            int.TryParse(parameters.GetParameterResolved("max_value_path", escape: false), out int maxPathLength);
            int.TryParse(parameters.GetParameterResolved("max_value_folder", escape: false), out int maxFolderLength);
            int.TryParse(parameters.GetParameterResolved("max_value_file", escape: false), out int maxFileLength);
            
            // An empty result ends the action without a finding.
            xmlFile = _backboneManager.GetIndexFileFromBackboneKeyOrFile(action, xmlFile, true);
            if (string.IsNullOrEmpty(xmlFile))
            {
                return;
            }

            XmlDocument xmlDocument = _engine.GetXmlDocument(xmlFile, parseDTD);
            XmlNamespaceManager nameSpaceManager = _engine.GetXmlNameSpaceManager(xmlFile, parseDTD);

            if (xmlDocument == null || nameSpaceManager == null)
            {
                _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rpt_cannot_load_file"), true,
                    findingItems: xmlFile);
                return;
            }

            // get xpath from Backbone profile
            if (WorkflowExtensionEctdJp.GetXPathDefinitions(_engine, backboneKey) == false)
            {
                // The leaf and href XPaths come from this load, so a failure is logged and the
                // action stops.
                _logger.LogError("Error getting Xpath definitions for {0}", backboneKey);
                return;
            }

            foreach (XmlNode leaf in xmlDocument.SelectNodes(WorkflowExtensionEctdJp.XPathLeaf, nameSpaceManager)!)
            {
                string sRefFileName = XmlHelper.ValueFromNode<string>(leaf.SelectSingleNode(WorkflowExtensionEctdJp.XPathHref, nameSpaceManager));

                if (string.IsNullOrEmpty(sRefFileName))
                {
                    continue;
                }

                // get full file name
                string path = IO.BuildFullPath1(_engine.GetVariable<string>("r_sequence_path_backslash"), sRefFileName);
                if (!string.IsNullOrEmpty(startCountingAfter))
                {
                    // Every occurrence is removed, ignoring case, so lengths count only the rest:
                    // with start_counting_after "C:\sub\", "C:\sub\0001\m1\jp\a.pdf" becomes
                    // "0001\m1\jp\a.pdf", which is 16 characters.
                    path = path.Replace(startCountingAfter, "", StringComparison.InvariantCultureIgnoreCase);
                }

                // The limit is inclusive, so a path of exactly maxPathLength characters passes.
                if (path.Length > maxPathLength && maxPathLength > -1)
                {
                    _engine.Reporting.AddFinding(action, null, null,
                        _engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_ref_max_path_length"),
                        false, false, false, path);
                }

                // The last part is the file name itself; folder parts and the file name are
                // checked separately below.
                string[] pathParts = path.Split(Path.DirectorySeparatorChar);
                foreach (string part in pathParts)
                {
                    // With maxFolderLength 3, "0001" (4 characters) is reported with the part in
                    // brackets, while "a.pdf" also exceeds 3 but is left to the file-name check
                    // because it equals the file name.
                    if (part.Length > maxFolderLength && maxFolderLength > -1)
                    {
                        // check, if it is not a file
                        if (!Path.GetFileName(path).Equals(part))
                        {
                            _engine.Reporting.AddFinding(action, null, null,
                                _engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_ref_max_folder_length"),
                                false, false, false, path + " [" + part + "]");
                        }
                    }
                }

                // Path.GetFileName takes the text after the last separator, so for
                // "0001\m1\jp\a.pdf" a limit of 4 reports the path because "a.pdf" has 5
                // characters.
                if (Path.GetFileName(path).Length > maxFileLength && maxFileLength > -1)
                {
                    _engine.Reporting.AddFinding(action, null, null,
                        _engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_ref_max_filename_length"),
                        false, false, false, path);
                }
            }
        }
    }
}
