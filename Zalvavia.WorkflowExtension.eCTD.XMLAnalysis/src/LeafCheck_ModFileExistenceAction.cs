/*
 * Checks leaves that carry a modified-file attribute, which points to a leaf in another index file
 * as filename#ID. The file to check comes from xml_file (a file or a backbone key), and leaves are
 * selected by the optional xpath parameter or by //xxx:leaf. For each leaf with such an attribute,
 * the code checks in order that the leaf has its own ID, that its operation is listed, and that
 * the reference syntax holds. It then checks that the referenced index exists and, when enabled,
 * lies in a lower sequence, that it loads and holds a leaf with that ID, and that this leaf's href
 * names an existing file. The first failing step reports a finding and moves on to the next leaf.
 */
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Xml;

namespace Zalvavia.Workflow.Extension.eCTD.XMLAnalysis
{
    public class LeafCheck_ModFileExistenceAction : IWorkflowExtensionAction
    {
        private readonly IWorkflowEngine _engine;
        private readonly IBackboneManager _backboneManager;

        /// <summary>
        /// force_id_reference and force_lower_seqs default to true, while physical_file_ignore,
        /// physical_file_only and allow_higher_seqs default to false. xpath defaults to //xxx:leaf.
        /// </summary>
        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            "xml_file",
            "operations",
            "force_id_reference",
            "force_lower_seqs",
            "allow_higher_seqs",
            "physical_file_ignore",
            "physical_file_only",
            "xpath",
            "parse_dtd"
        };

        public LeafCheck_ModFileExistenceAction(IWorkflowEngine engine, IBackboneManager backboneManager)
        {
            _engine = engine;
            _backboneManager = backboneManager;
        }

        public string Id => ActionIds.LeafCheck_ModFileExistence.ToString();

        public string Category { get; } = "eCTD";

        public string Subject { get; } = "XML Analysis";

        public string Name => "Check if referenced modified files exist";

        public string LicenseKey => "eCTD";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            string? xmlFile = parameters.GetParameterResolved("xml_file");
            List<string?> opers = [];
            // With an empty operations list every leaf is checked; entries are trimmed, so
            // "new, replace" yields "replace".
            opers.AddRange(parameters.GetParameterResolved("operations").Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries));

            bool blnParseDTD = _engine.BoolFromString(parameters.GetParameterResolved("parse_dtd"));
            // An explicitly empty value is also mapped to true, so leaving the parameter blank
            // keeps the check on.
            var param = parameters.GetParameterResolved("force_id_reference", "true");
            if (string.IsNullOrEmpty(param))
                param = "true";
            bool forceIdReference = _engine.BoolFromString(param);
            param = parameters.GetParameterResolved("force_lower_seqs", "true");
            if (string.IsNullOrEmpty(param))
                param = "true";
            bool forceLowerSequences = _engine.BoolFromString(param);
            // physical_file_only suppresses every finding except the one for a missing physical
            // target file, and physical_file_ignore skips that physical-file test.
            bool ignorePhysicalFile = _engine.BoolFromString(parameters.GetParameterResolved("physical_file_ignore", "false"));
            bool onlyPhysicalFile = _engine.BoolFromString(parameters.GetParameterResolved("physical_file_only", "false"));
            string xpath = parameters.GetParameterResolved("xpath", "");
            var allowHigherSequences = _engine.BoolFromString(parameters.GetParameterResolved("allow_higher_seqs", "false"));

            xmlFile = _backboneManager.GetIndexFileFromBackboneKeyOrFile(action, xmlFile, true);
            if (string.IsNullOrEmpty(xmlFile)) return;

            var xmlDoc = _engine.GetXmlDocument(xmlFile, blnParseDTD);
            var xmlnsManager = _engine.GetXmlNameSpaceManager(xmlFile, blnParseDTD);

            // Both the document and the namespace manager are tested here, and either one being
            // null ends the action with a load finding.
            if (xmlnsManager == null || xmlDoc == null)
            {
                _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rpt_cannot_load_file"), true, false, false, xmlFile);
                return;
            }
            if (string.IsNullOrEmpty(xpath))
                xpath = "//xxx:leaf";
            var xmlNodeList = xmlDoc.SelectNodes(xpath, xmlnsManager);
            // This counter counts only leaves that have a modified-file value, while Total is the
            // full node count.
            int iNodeNr = 0;
            foreach (XmlNode xmlNode in xmlNodeList)
            {
                // The attribute is read without the namespace manager, so it is matched by its
                // unprefixed name; the same holds for @ID and @operation below.
                string? modifiedFileValue = XmlHelper.ValueFromNode(xmlNode.SelectSingleNode("@modified-file"));
                if (!string.IsNullOrEmpty(modifiedFileValue))
                {
                    string strLeafDescription = XmlHelper.GetLeafDescriptionModifiedFile(xmlNode, xmlnsManager);
                    // The leaf's own ID serves as progress text and must be present.
                    string fileReferenceId = XmlHelper.ValueFromNode(xmlNode.SelectSingleNode("@ID"));

                    _engine.SetProgressText(action, new Progress { Message = fileReferenceId, Current = iNodeNr++, Total = xmlNodeList.Count });

                    // check format
                    if (string.IsNullOrEmpty(fileReferenceId))
                    {
                        // A missing ID is checked before the operation filter, so it is flagged
                        // even on leaves whose operation is not listed.
                        if (!onlyPhysicalFile)
                        {
                            _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_no_valid_leaf_id"), true, false, false, _engine.RemoveAppPathFromPath(xmlFile) + " : " + strLeafDescription);
                        }
                        continue;
                    }
                    // A leaf without an operation attribute yields "XXX" and is skipped whenever a
                    // list is given; e.g. operations "new,replace" skips a leaf with operation
                    // delete.
                    if (opers.Count > 0 &&
                        !opers.Contains(XmlHelper.ValueFromNode(xmlNode.SelectSingleNode("@operation"), "XXX")))
                        continue;
                    
                    // This is the split point of filename#ID; e.g. "../0001/index.xml#a1" gives
                    // filename "../0001/index.xml" and ID "a1". A position of 0 (no filename) or
                    // -1 (no '#') fails the syntax check when force_id_reference is on.
                    int iPosHash = modifiedFileValue.IndexOf('#');
                    if (iPosHash <= 0 & forceIdReference)
                    {
                        if (!onlyPhysicalFile)
                        {
                            _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_invalid_file_ref_syntax"), true, false, false, _engine.RemoveAppPathFromPath(xmlFile) + " : " + strLeafDescription);
                        }
                        continue;
                    }
                    // With force_id_reference off, a value without '#' keeps the whole string as
                    // the filename and an empty ID, which still leads to the syntax finding
                    // further down.
                    string modifiedFilename = iPosHash >= 0 ? modifiedFileValue.Substring(0, iPosHash) : modifiedFileValue;
                    string modifiedId = iPosHash >= 0 ? modifiedFileValue.Substring(iPosHash + 1) : "";
                    if (modifiedFilename.Length > 0 && modifiedId.Length > 0)
                    {
                        // This is the folder of the checked file, including its trailing
                        // separator. After BuildFullPath the variable holds the full path of the
                        // referenced index file, not a folder.
                        var strIndexDir = xmlFile.Substring(0, xmlFile.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                        strIndexDir = _backboneManager.BuildFullPath(strIndexDir, modifiedFilename, true);

                        if (_backboneManager.FileExists(strIndexDir))
                        {
                            // Sequences are compared as strings with the invariant culture:
                            // against current "0005", "0002" passes, "0005" is the same sequence
                            // and "0007" is higher. A null sequence compares lower than any string
                            // and passes both tests.
                            if (forceLowerSequences)
                            {
                                // getting sequence from path and check if sequence is lower
                                string? strSeqFileName = IO.GetSequenceFromFilePath(_engine, strIndexDir);
                                // r_app_sequence defaults to "0000". While this check is on, a
                                // reference into the current sequence is always rejected, even
                                // with allow_higher_seqs.
                                if (string.Compare(strSeqFileName, _engine.GetVariable("r_app_sequence", "0000"), StringComparison.InvariantCulture) == 0)
                                {
                                    // found reference in the same application
                                    if (!onlyPhysicalFile)
                                    {
                                        _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_xmlanalysis_ref_file_in_same_seq", "The leaf referenced by modified-file must not exist in the current sequence."), true, false, false, _engine.RemoveAppPathFromPath(xmlFile) + " : " + strLeafDescription);
                                    }
                                    continue;
                                }
                                // allow_higher_seqs lifts only this second test.
                                if (!allowHigherSequences && string.Compare(strSeqFileName, _engine.GetVariable("r_app_sequence", "0000"), StringComparison.InvariantCulture) > 0)
                                {
                                    if (!onlyPhysicalFile)
                                    {
                                        _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_xmlanalysis_ref_file_only_allowed_in_a_prev_seq", "The leaf referenced by modified-file must exist in a previously submitted sequence, with a lower sequence number."), true, false, false, _engine.RemoveAppPathFromPath(xmlFile) + " : " + strLeafDescription);
                                    }
                                    continue;
                                }
                            }
                            // load xml
                            XmlDocument? indexDoc;
                            XmlNamespaceManager? xmlnsManagerIndex = null;
                            try
                            {
                                // The first attempt parses the DTD, using offline validation and
                                // the URI mappings from the configuration's DTD folder. On any
                                // exception a second load ignores the DTD, and if that fails too,
                                // indexDoc ends up null.
                                indexDoc = XmlHelper.LoadXmlFile(strIndexDir, DtdProcessing.Parse, _engine.GetVariable("r_offline_validation", false), Path.Combine(_engine.Config.ConfigPath, "DTD", "UriMappings.xml"));
                                xmlnsManagerIndex = new XmlNamespaceManager(indexDoc.NameTable);
                                XmlHelper.SetNamespaces(xmlnsManagerIndex, indexDoc);
                            }
                            catch
                            {
                                try
                                {
                                    indexDoc = XmlHelper.LoadXmlFile(strIndexDir, DtdProcessing.Ignore, _engine.GetVariable("r_offline_validation", false), Path.Combine(_engine.Config.ConfigPath, "DTD", "UriMappings.xml"));
                                    xmlnsManagerIndex = new XmlNamespaceManager(indexDoc.NameTable);
                                    XmlHelper.SetNamespaces(xmlnsManagerIndex, indexDoc);
                                }
                                catch
                                {
                                    indexDoc = null;
                                }
                            }
                            if (indexDoc != null && xmlnsManagerIndex != null)
                            {
                                // This is a linear search for the first leaf whose ID attribute
                                // equals the ID after '#', compared ordinally and
                                // case-sensitively.
                                var node = indexDoc.SelectNodes("//xxx:leaf[@ID]", xmlnsManagerIndex)?.Cast<XmlNode>()
                                    .FirstOrDefault(n => n.Attributes?["ID"]?.Value == modifiedId);
                                if (node != null)
                                {
                                    string fileReference = "";
                                    try
                                    {
                                        // If the attribute is absent or the leaf has no
                                        // attributes, the exception is swallowed and fileReference
                                        // stays empty, which leads to the no-content finding.
                                        fileReference = node.Attributes.GetNamedItem("xlink:href").Value;
                                    }
                                    catch { }
                                    if (fileReference.Length > 0)
                                    {
                                        if (!ignorePhysicalFile)
                                        {
                                            // This is the folder of the referenced index file,
                                            // without a trailing separator. The target leaf's href
                                            // is resolved against it, not against the checked
                                            // file's folder.
                                            string filePath = strIndexDir.Substring(0, strIndexDir.LastIndexOf(Path.DirectorySeparatorChar));
                                            fileReference = _backboneManager.BuildFullPath(filePath, fileReference, true);
                                            // This check goes directly to disk with File.Exists,
                                            // unlike the index file, which went through the
                                            // backbone manager.
                                            if (!File.Exists(fileReference))
                                            {
                                                // This is the only finding not gated by
                                                // physical_file_only, since it is the physical-file
                                                // result that this option keeps.
                                                _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_ref_file_not_found"), true, false, false, _engine.RemoveAppPathFromPath(xmlFile) + " : " + strLeafDescription);
                                                continue;
                                            }
                                        }
                                    }
                                    else
                                    {
                                        if (!onlyPhysicalFile)
                                        {
                                            _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_ref_file_no_content"), true, false, false, _engine.RemoveAppPathFromPath(xmlFile) + " : " + strLeafDescription);
                                        }
                                    }
                                }
                                else
                                {
                                    if (!onlyPhysicalFile)
                                    {
                                        // This finding also shows the raw modified-file value, so
                                        // the ID that was not found can be seen.
                                        _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_ref_leaf_not_found"), true, false, false, _engine.RemoveAppPathFromPath(xmlFile) + " : " + modifiedFileValue + " - " + strLeafDescription);
                                    }
                                    continue;
                                }
                            }
                            else
                            {
                                if (!onlyPhysicalFile)
                                {
                                    // The report shows the resolved index path followed by the
                                    // checked file and the leaf.
                                    _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_ref_index_file_not_loaded"), true, false, false, strIndexDir + _engine.Localization.AddWrapper("i18n_txt_rpt_as_referenced_from") + _engine.RemoveAppPathFromPath(xmlFile) + " : " + strLeafDescription);
                                }
                                continue;
                            }
                        }
                        else
                        {
                            if (!onlyPhysicalFile)
                            {
                                // The backbone manager did not find the referenced index at the
                                // resolved path.
                                _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_ref_index_file_not_found"), true, false, false, strIndexDir + _engine.Localization.AddWrapper("i18n_txt_rpt_as_referenced_from") + _engine.RemoveAppPathFromPath(xmlFile) + " : " + strLeafDescription);
                            }
                            continue;
                        }
                    }
                    else
                    {
                        // This branch is reached when the filename or the ID is empty after the
                        // split.
                        if (!onlyPhysicalFile)
                        {
                            _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_invalid_file_ref_syntax"), true, false, false, _engine.RemoveAppPathFromPath(xmlFile) + " : " + strLeafDescription);
                        }
                        continue;
                    }
                }
            }
        }
    }
}
