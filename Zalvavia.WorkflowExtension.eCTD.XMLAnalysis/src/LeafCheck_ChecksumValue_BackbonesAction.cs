/*
 * Checks the checksum attribute of content-file leaves in each backbone index that an earlier step
 * stored in the engine variable r_backbones_found and that the "backbones" parameter selects for
 * the current sequence. For each such index, the leaf, checksum, href and operation are read
 * through XPath expressions from the profile's backbone definition for that backbone id. Leaves
 * with operation new, append or replace but no checksum are reported together with the MD5
 * computed for the referenced file. For leaves that carry both a checksum and an href, the located
 * file is hashed and compared. Matches are written to the baseline optimization cache, and files
 * for which CheckPreviousMd5ValidationResults returns true are skipped before hashing.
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
    public class LeafCheck_ChecksumValue_BackbonesAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly IBackboneManager _backboneManager;
        private readonly ILogger<LeafCheck_ChecksumValue_BackbonesAction> _logger;

        public string Id => ActionIds.LeafCheck_ChecksumValue_Backbones.ToString();

        public string Category { get; } = "eCTD";

        public string Subject { get; } = "XML Analysis";

        public string Name => "Checksum for content files (backbones)";

        public string LicenseKey => "eCTD";

        /// <summary>
        /// These are the parameter names the engine resolves for this action. backbones selects
        /// which identified backbones are checked, and parse_dtd is passed to the XML loading
        /// calls.
        /// </summary>
        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            "backbones",
            "parse_dtd"
        };

        public LeafCheck_ChecksumValue_BackbonesAction(IWorkflowEngine engine, ILogger<LeafCheck_ChecksumValue_BackbonesAction> logger,
                                        IBackboneManager backboneManager)
        {
            _engine = engine;
            _logger = logger;
            _backboneManager = backboneManager;
        }

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            string p_Backbones = parameters.GetParameterResolved("backbones");
            bool blnParseDTD = _engine.BoolFromString(parameters.GetParameterResolved("parse_dtd"));

            var backboneDefinitions = _engine.Profile.GetBackboneDefinitions();

            // An earlier action must fill this list. When the variable is missing, the run ends
            // with a single error finding, while an empty list simply reports nothing.
            var backbones_found = _engine.GetVariable<List<IdentifiedBackbone>>("r_backbones_found", null);
            if (backbones_found == null)
            {
                _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rule_error_processing"), true, false, false, _engine.Localization.AddWrapper("i18n_rpt_no_backbones_found"));
                return;
            }

            foreach (var backbone in backbones_found)
            {
                if (backbone.IsBackboneSelectedAndInCurrentSequence(p_Backbones))
                {
                    // only start check if relevant backbone was found.
                    // Locate indexfile
                    var xmldocIndex = _engine.GetXmlDocument(backbone.FileName, blnParseDTD);
                    // Only the namespace manager is tested to detect a load failure. A null result
                    // reports the file as unloadable and moves on to the next backbone.
                    var xmlnsManager = _engine.GetXmlNameSpaceManager(backbone.FileName, blnParseDTD);

                    if (xmlnsManager == null)
                    {
                        _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rpt_cannot_load_file"), true, false, false, backbone.FileName);
                        continue;
                    }

                    // Leaf selection, like the per-leaf lookups below, uses the XPaths defined for
                    // this backbone's id, so each backbone type supplies its own paths.
                    var nodesLeaf = xmldocIndex.SelectNodes(backboneDefinitions[backbone.Id].LeafXPath, xmlnsManager);

                    // This progress counter advances only for leaves whose file is located, so it
                    // can stay below nodesLeaf.Count.
                    int iNodeNr = 0;
                    foreach (XmlNode xmlnLeaf in nodesLeaf)
                    {
                        // Missing nodes yield the empty-string default, so an absent checksum and
                        // an empty one are treated alike.
                        var strChecksum = XmlHelper.ValueFromNode(xmlnLeaf.SelectSingleNode(backboneDefinitions[backbone.Id].ChecksumXPath, xmlnsManager), "");
                        var strHref = XmlHelper.ValueFromNode(xmlnLeaf.SelectSingleNode(backboneDefinitions[backbone.Id].HREFXPath, xmlnsManager), "");
                        var strOperation = XmlHelper.ValueFromNode(xmlnLeaf.SelectSingleNode(backboneDefinitions[backbone.Id].OperationXPath, xmlnsManager), "");
                        // This is an ordinal, case-sensitive match: only these three exact
                        // lowercase values demand a checksum, so a delete leaf or an operation of
                        // "Replace" does not.
                        if (strOperation.Equals("append") || strOperation.Equals("replace") || strOperation.Equals("new"))
                        {
                            // check on missing checksum
                            if (string.IsNullOrEmpty(strChecksum))
                            {
                                // This placeholder stands in for the computed hash when the file
                                // cannot be located or hashed, so the finding is still written.
                                string strCalculatedChecksum = _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_xmlanalysis_md5_not_found", "File not found?");
                                try
                                {
                                    // The href uses '/' separators. It is converted to the
                                    // platform separator and joined to the index file's folder,
                                    // e.g. folder seq/0001 and href m1/cover.pdf give
                                    // seq/0001/m1/cover.pdf on a '/' platform.
                                    var strPhysicalContent = _backboneManager.LocateFile(Path.Combine(Path.GetDirectoryName(backbone.FileName), strHref.Replace('/', Path.DirectorySeparatorChar)));
                                    if (strPhysicalContent != null)
                                    {
                                        strCalculatedChecksum = MD5.ComputeHashString(strPhysicalContent);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // A failure here is only logged. The finding below still
                                    // follows, carrying the placeholder text.
                                    _logger.LogError(ex, "Error calculating checksum for {0}", strHref);
                                }
                                // Because the checksum is empty, the comparison block below is
                                // skipped, so such a leaf gets exactly this one finding.
                                _engine.Reporting.AddFinding(action, null, null, _engine.RemoveAppPathFromPath(backbone.FileName) + ": " + XmlHelper.GetLeafDescription(xmlnLeaf, xmlnsManager), false, false, false,
                                        _engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_correct_checksum") + strCalculatedChecksum + " / " + _engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_provided_checksum") + _engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_missing_checksum"));
                            }
                        }
                        // This block runs for any operation, including ones not listed above, as
                        // long as both checksum and href are present.
                        if (!string.IsNullOrEmpty(strChecksum) && !string.IsNullOrEmpty(strHref))
                        {
                            try
                            {
                                // we need to find the content file
                                var strFilePhysical = _backboneManager.LocateFile(Path.Combine(Path.GetDirectoryName(backbone.FileName), strHref.Replace('/', Path.DirectorySeparatorChar)));
                                // An href that cannot be located is skipped silently here, with no
                                // finding and no progress step.
                                if (strFilePhysical == null)
                                    continue;

                                _engine.SetProgressText(action, new Progress { Message = strFilePhysical, 
                                                                              Current = iNodeNr++, Total = nodesLeaf.Count });
                                
                                // A true result skips hashing and comparing this file entirely.
                                if (WorkflowExtensionEctdXMLAnalysis.CheckPreviousMd5ValidationResults(_engine, _logger, strFilePhysical))
                                    continue;

                                string strCalculatedChecksum = MD5.ComputeHashString(strFilePhysical);

                                // Letter case is ignored, so checksums that differ only in upper
                                // or lower case hex digits count as equal.
                                if (!strCalculatedChecksum.Equals(strChecksum, StringComparison.OrdinalIgnoreCase))
                                {
                                    _engine.Reporting.AddFinding(action, null, null, _engine.RemoveAppPathFromPath(backbone.FileName) + ": " + XmlHelper.GetLeafDescription(xmlnLeaf, xmlnsManager), false, false, false,
                                            _engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_correct_checksum") + strCalculatedChecksum + " / " + _engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_provided_checksum") + strChecksum);
                                }
                                else
                                {
                                    // write checksum result to baseline
                                    // get last write time
                                    FileInfo fileInfo = new FileInfo(strFilePhysical);
                                    DateTime lastWriteTime = fileInfo.LastWriteTime;

                                    // The key is the physical path plus "/MD5", and the value is
                                    // the file's last write time in the sortable "s" format, local
                                    // and without zone. Only matching files are written.
                                    _engine.Reporting.OutBaselineOptimizationCache("overwrite", strFilePhysical + "/MD5", lastWriteTime.ToString("s"));
                                }
                            }
                            catch (Exception ex)
                            {
                                // Any failure while locating, hashing or caching becomes a generic
                                // finding for this leaf, and the loop continues with the next one.
                                _logger.LogError(ex, "Error in LeafCheck_ChecksumValue_Backbones");
                                _engine.Reporting.AddFinding(action, null, null, _engine.RemoveAppPathFromPath(backbone.FileName) + ": " + XmlHelper.GetLeafDescription(xmlnLeaf, xmlnsManager), false, false, false, "Error checking file");
                            }
                        }
                    }
                }
            }
        }
    }
}
