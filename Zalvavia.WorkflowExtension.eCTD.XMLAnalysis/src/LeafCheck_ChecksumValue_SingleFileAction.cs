/*
 * Checks checksum attributes in a single eCTD XML file, given directly or as a backbone key that
 * the backbone manager resolves. Each leaf is found with the fixed path //xxx:leaf, and its
 * checksum, xlink:href and operation attributes are read. Leaves with operation new, append or
 * replace but no checksum are reported. For leaves that have both a checksum and an href, the
 * referenced file is located, hashed with MD5 and compared. Matching files are recorded in the
 * baseline optimization cache, and files for which CheckPreviousMd5ValidationResults returns true
 * are skipped.
 */
using static Zalvavia.Cryptography.HashAlgorithms;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Xml;

namespace Zalvavia.Workflow.Extension.eCTD.XMLAnalysis
{
    public class LeafCheck_ChecksumValue_SingleFileAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly IBackboneManager _backboneManager;
        private readonly ILogger<LeafCheck_ChecksumValue_SingleFileAction> _logger;

        /// <summary>
        /// xml_file names the file or backbone key to check, and parse_dtd is passed on to the XML
        /// loading calls.
        /// </summary>
        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            "xml_file",
            "parse_dtd"
        };

        public LeafCheck_ChecksumValue_SingleFileAction(IWorkflowEngine engine, ILogger<LeafCheck_ChecksumValue_SingleFileAction> logger,
                                        IBackboneManager backboneManager)
        {
            _engine = engine;
            _logger = logger;
            _backboneManager = backboneManager;
        }

        public string Id => ActionIds.LeafCheck_ChecksumValue_SingleFile.ToString();

        public string Category { get; } = "eCTD";

        public string Subject { get; } = "XML Analysis";

        public string Name => "Checksum for content files (single Xml file)";

        public string LicenseKey => "eCTD";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            string? strXmlFile = parameters.GetParameterResolved("xml_file");
            bool blnParseDTD = _engine.BoolFromString(parameters.GetParameterResolved("parse_dtd"));

            // The resolved path replaces the raw parameter, and an empty result ends the action.
            strXmlFile = _backboneManager.GetIndexFileFromBackboneKeyOrFile(action, strXmlFile, true);
            if (string.IsNullOrEmpty(strXmlFile)) return;
            var xmldoc = _engine.GetXmlDocument(strXmlFile, blnParseDTD);
            var xmlns = _engine.GetXmlNameSpaceManager(strXmlFile, blnParseDTD);

            // A load failure is detected through the namespace manager alone.
            if (xmlns == null)
            {
                _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rpt_cannot_load_file"), true, false, false, strXmlFile);
                return;
            }
            // The xxx and xlink prefixes in these XPaths must be bound by the namespace manager
            // the engine built for this file.
            var nodesLeaf = xmldoc.SelectNodes("//xxx:leaf", xmlns);

            int iNodeNr = 0;
            foreach (XmlNode xmlnLeaf in nodesLeaf)
            {
                var strChecksum = XmlHelper.ValueFromNode(xmlnLeaf.SelectSingleNode("@checksum", xmlns), "");
                var strHref = XmlHelper.ValueFromNode(xmlnLeaf.SelectSingleNode("@xlink:href", xmlns), "");
                var strOperation = XmlHelper.ValueFromNode(xmlnLeaf.SelectSingleNode("@operation", xmlns), "");
                // This is an exact, case-sensitive match. Unlike the backbone variant, the
                // missing-checksum finding here names no computed hash.
                if (strOperation.Equals("append") || strOperation.Equals("replace") || strOperation.Equals("new"))
                {
                    // check on missing checksum
                    if (string.IsNullOrEmpty(strChecksum))
                    {
                        _engine.Reporting.AddFinding(action, null, null, _engine.RemoveAppPathFromPath(strXmlFile) + ": " + XmlHelper.GetLeafDescription(xmlnLeaf, xmlns), false, false, false,
                                _engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_missing_checksum"));
                    }
                }
                // This applies to leaves of any operation that carry both values. A file that
                // cannot be located is passed over without a finding.
                if (!string.IsNullOrEmpty(strChecksum) && !string.IsNullOrEmpty(strHref))
                {
                    // we need to find the content file
                    var strFilePhysical = _backboneManager.LocateFile(Path.Combine(Path.GetDirectoryName(strXmlFile), strHref.Replace('/', Path.DirectorySeparatorChar)));
                    if (strFilePhysical != null)
                    {
                        // Only the file name is shown. The counter advances only for located
                        // files, so it may stop short of Total.
                        _engine.SetProgressText(action, new Progress {Message = Path.GetFileName(strFilePhysical), Current = iNodeNr++, Total = nodesLeaf.Count });
                        
                        // A true result skips hashing and comparing for this file.
                        if (WorkflowExtensionEctdXMLAnalysis.CheckPreviousMd5ValidationResults(_engine, _logger, strFilePhysical))
                           continue;

                        // No try/catch surrounds locating or hashing here, so an exception leaves
                        // Execute and the remaining leaves are not checked.
                        string strCalculatedChecksum = MD5.ComputeHashString(strFilePhysical);

                        // The comparison ignores the letter case of the hex string.
                        if (!strCalculatedChecksum.Equals(strChecksum, StringComparison.OrdinalIgnoreCase))
                        {
                            _engine.Reporting.AddFinding(action, null, null, _engine.RemoveAppPathFromPath(strXmlFile) + ": " + XmlHelper.GetLeafDescription(xmlnLeaf, xmlns), false, false, false,
                                    _engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_correct_checksum") + strCalculatedChecksum + " / " + _engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_provided_checksum") + strChecksum);
                        }
                        else
                        {
                            // write checksum result to baseline
                            // get last write time
                            FileInfo fileInfo = new FileInfo(strFilePhysical);
                            DateTime lastWriteTime = fileInfo.LastWriteTime;

                            // Only matching files are cached, keyed by the physical path plus
                            // "/MD5", with the last write time in the sortable "s" format.
                            _engine.Reporting.OutBaselineOptimizationCache("overwrite", strFilePhysical + "/MD5", lastWriteTime.ToString("s"));
                            continue;
                        }
                    }
                }
            }
        }
    }
}
