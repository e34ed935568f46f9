/*
 * Checks leaves in an eCTD index XML that carry a modified-file attribute against the leaf they
 * point to in another index file. Execute resolves the parameters, loads the current index,
 * selects leaves with the given XPath and, for each one, splits modified-file at '#' into a
 * relative index path and a leaf ID. It then loads that index, retrying without DTD processing if
 * loading fails, and finds the referenced leaf by ID. Depending on check_mode it compares
 * checksums, checks that the target is a study file, or compares node paths and ancestor
 * attributes through IsValidCrossNodeOperation and CompareAttributes. Reference problems such as
 * bad syntax, a missing or unloadable index, a missing leaf or an empty href are logged, not
 * reported as findings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Xml;
using System.Xml.XPath;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

// ReSharper disable InconsistentNaming

namespace Zalvavia.Workflow.Extension.eCTD.XMLAnalysis
{
    public partial class LeafCheck_ModFilePropertiesAction : IWorkflowExtensionAction
    {
        /// <summary>
        /// Engine services used throughout: parameter conversion, XML loading, workflow variables,
        /// reporting, localization, config paths and progress text.
        /// </summary>
        private readonly IWorkflowEngine _engine;
        /// <summary>
        /// Resolves backbone keys to index files, builds full paths, checks file existence and
        /// loads the naming file used by the cross-node exception.
        /// </summary>
        private readonly IBackboneManager _backboneManager;

        /// <summary>
        /// Receives the errors for references that cannot be resolved; these never become report
        /// findings.
        /// </summary>
        private readonly ILogger<LeafCheck_ModFilePropertiesAction> _logger;

        public LeafCheck_ModFilePropertiesAction(IWorkflowEngine engine, ILogger<LeafCheck_ModFilePropertiesAction> logger, IBackboneManager backboneManager)
        {
            _engine = engine;
            _logger = logger;
            _backboneManager = backboneManager;
        }

        /// <summary>
        /// Metadata exposed through the IWorkflowExtensionAction contract; Parameters lists the
        /// declared parameter names, while Execute also reads version_xpath with an empty default.
        /// </summary>
        public string Id => ActionIds.LeafCheck_ModFileProperties.ToString();
        public string Category => "eCTD";
        public string Subject => "XML Analysis";
        public string Name => "Check properties of referenced modified file";
        public IEnumerable<string> Parameters { get; } = new HashSet<string>() { "xml_file", "xpath", "check_mode", "parse_dtd", "exceptional_operations" };
        public string LicenseKey => "eCTD";

        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            // xml_file may be a backbone key or a file; its raw value is kept in backboneKey
            // before it is resolved to an index file path.
            var xmlFileName = parameters!.GetParameterResolved("xml_file");
            var xpath = parameters.GetParameterResolved("xpath");
            // check_mode defaults to empty; the short names below are translated to LocalDef
            // constants, and any other value is kept as given and compared directly.
            var checkMode = parameters.GetParameterResolved("check_mode", false, "");
            var parseDtd = _engine.BoolFromString(parameters.GetParameterResolved("parse_dtd"));
            var versionXPath = parameters.GetParameterResolved("version_xpath", false, "");
            // By default the version is read from a dtd-version or schema-version attribute on the
            // root element; the same XPath is applied to both index files so their versions can be
            // compared.
            if (string.IsNullOrEmpty(versionXPath))
                versionXPath = "/*/@dtd-version|/*/@schema-version";
            // Used with string.Contains against the leaf's operation, so it works as a substring
            // test: with "delete,replace", the operations "delete" and "replace" both count as
            // exceptional.
            var exceptionalOperations = parameters.GetParameterResolved("exceptional_operations", false, "delete");
            // The unresolved key is later the id for loading the naming file in the cross-node
            // exception check.
            var backboneKey = xmlFileName;

            // Each short name is compared exactly, with case sensitivity; the first match rewrites
            // checkMode, so later comparisons see the constant instead.
            if (checkMode.Equals("identical_checksums"))
                checkMode = LocalDef.MODE_IDENTICAL_CHECKSUMS;
            if (checkMode.Equals("stf_leaf_modifying_non_stf_leaf"))
                checkMode = LocalDef.MODE_STF_LEAF_MODIFYING_NON_STF_LEAF;
            if (checkMode.Equals("initial_sequence_only_allows_new"))
                checkMode = LocalDef.MODE_INITIAL_SEQUENCE_ONLY_ALLOWS_NEW;
            if (checkMode.Equals("cross_node_reference"))
                checkMode = LocalDef.MODE_CROSS_NODE_REFERENCE;
            if (checkMode.Equals("cross_node_reference_eu_11_10"))
                checkMode = LocalDef.MODE_CROSS_NODE_REFERENCE_EU_11_10;
            if (checkMode.Equals("cross_node_reference_ch_11_10"))
                checkMode = LocalDef.MODE_CROSS_NODE_REFERENCE_CH_11_10;
            if (checkMode.Equals("cross_node_reference_eu_11_bp2"))
                checkMode = LocalDef.MODE_CROSS_NODE_REFERENCE_EU_11_BP2;
            if (checkMode.Equals("metadata_change"))
                checkMode = LocalDef.MODE_META_DATA_CHANGE;

            // An empty result ends the action with no finding and no log entry.
            xmlFileName = _backboneManager.GetIndexFileFromBackboneKeyOrFile(action, xmlFileName, true);
            if (string.IsNullOrEmpty(xmlFileName))
                return;

            var document = _engine.GetXmlDocument(xmlFileName, parseDtd);
            var namespaceMgr = _engine.GetXmlNameSpaceManager(xmlFileName, parseDtd);

            // If either the document or its namespace manager cannot be obtained, one finding is
            // reported and no leaves are examined.
            if (namespaceMgr == null || document == null)
            {
                _engine.Reporting.AddFinding(action, null, null,
                    _engine.Localization.AddWrapper("i18n_rpt_cannot_load_file"), true, false, false, xmlFileName);
                return;
            }


            // determine dtd version
            var currentVersion = "";
            // Selected without a namespace manager; when no node matches, currentVersion stays
            // empty.
            var currentVersionNode = document.SelectSingleNode(versionXPath);
            if (currentVersionNode != null)
                currentVersion = currentVersionNode.Value;
            // The root element name serves as the doctype; the cross-node exception only applies
            // when both files have the same root name.
            var currentDoctype = document!.DocumentElement?.Name;


            var leafNodes = document.SelectNodes(xpath, namespaceMgr);

            var count = 0;
            // The two sequence variables are only compared in the initial-sequence mode.
            var sequence = _engine.GetVariable<string>("r_app_sequence");
            var sequenceInitial = _engine.GetVariable<string>("r_app_sequence_initial");

            foreach (XmlNode leafNode in leafNodes!)
            {
                var modifiedFile = XmlHelper.ValueFromNode<string>(leafNode.SelectSingleNode("@modified-file"));
                // Leaves without modified-file are skipped before the progress update, so they
                // never advance the counter.
                if (string.IsNullOrEmpty(modifiedFile)) continue;
                var leafNodeDescription = XmlHelper.GetLeafDescription(leafNode, namespaceMgr);
                var leafId = XmlHelper.ValueFromNode<string>(leafNode.SelectSingleNode("@ID"));


                // count is post-incremented, so Current starts at 0; Total counts every selected
                // leaf, including the skipped ones.
                _engine.SetProgressText(action, new Progress { Message = modifiedFile, Current = count++, Total = leafNodes.Count });

                if (checkMode.Equals(LocalDef.MODE_INITIAL_SEQUENCE_ONLY_ALLOWS_NEW))
                {
                    // In this mode, when the current sequence is the initial one, any operation
                    // other than "new" is reported, and a missing operation counts as "". The mode
                    // then moves to the next leaf without resolving the reference.
                    if (sequence.Equals(sequenceInitial) && !XmlHelper.ValueFromNode<string>(leafNode.SelectSingleNode("@operation"), "").Equals("new"))
                    {
                        _engine.Reporting.AddFinding(action, null, null,
                            _engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_op_in_initial_must_be_new"), true, false,
                            false,
                            leafNodeDescription);
                    }
                    continue;
                }


                // Without an ID the leaf gets a finding and is not checked further.
                if (string.IsNullOrEmpty(leafId))
                {
                    _engine.Reporting.AddFinding(action, null, null,
                        _engine.Localization.AddWrapper("i18n_txt_rpt_xmlanalysis_no_valid_leaf_id"), true, false, false,
                        $"{_engine.RemoveAppPathFromPath(xmlFileName)} : {leafNodeDescription}");
                    continue;
                }

                // check if file mentioned in tag exists at all
                var splitPos = modifiedFile.IndexOf('#');
                // splitPos is -1 when there is no '#' and 0 when the value starts with it; both
                // are logged. For "../0000/index.xml#node-1", splitPos is 17, which gives
                // "../0000/index.xml" and leaf ID "node-1".
                if (splitPos <= 0)
                {
                    _logger.LogError("{0} : {1} {2} : {3}", action.Activity.Name, _engine.Localization.Get("i18n_txt_rpt_xmlanalysis_invalid_file_ref_syntax"), _engine.RemoveAppPathFromPath(xmlFileName),
                        leafNodeDescription);

                    continue;
                }

                // continue normal processing
                var referencedIndexFilePathOriginal = modifiedFile.Substring(0, splitPos);
                var referencedLeafId = modifiedFile.Substring(splitPos + 1);
                // A trailing '#' leaves an empty leaf ID; such leaves are skipped without a log
                // entry.
                if (referencedIndexFilePathOriginal.Length <= 0 || referencedLeafId.Length <= 0)
                    continue;


                // Keeps the directory of the current index including its trailing separator; with
                // no separator, LastIndexOf returns -1 and the result is empty.
                var indexFilePath = xmlFileName.Substring(0, xmlFileName.LastIndexOf(Path.DirectorySeparatorChar) + 1);
                // The relative index path from modified-file is combined with the current index
                // directory.
                var referencedIndexFilePath = _backboneManager.BuildFullPath(indexFilePath, referencedIndexFilePathOriginal, true);
                if (!_backboneManager.FileExists(referencedIndexFilePath))
                {
                    _logger.LogError("{0} : {1} ({2}) at leaf {3} : {4}", action.Activity.Name, _engine.Localization.Get("i18n_txt_rpt_xmlanalysis_ref_index_file_not_found"),
                        modifiedFile.Substring(0, splitPos), _engine.RemoveAppPathFromPath(xmlFileName), leafNodeDescription);
                    continue;
                }


                XmlDocument? indexDocument;
                XmlNamespaceManager? namespaceManager = null;
                try
                {
                    // The first attempt parses the DTD, using the offline-validation variable and
                    // the configured URI mapping file. Any exception leads to a second attempt
                    // with DtdProcessing.Ignore, and if that fails too the document is null.
                    indexDocument = XmlHelper.LoadXmlFile(referencedIndexFilePath, DtdProcessing.Parse, _engine.GetVariable("r_offline_validation", false), Path.Combine(_engine.Config.ConfigPath, "DTD", "UriMappings.xml"));
                    // The leaf lookup below depends on this manager for its xxx prefix.
                    namespaceManager = new XmlNamespaceManager(indexDocument!.NameTable);
                    XmlHelper.SetNamespaces(namespaceManager, indexDocument);
                }
                catch (Exception)
                {
                    try
                    {
                        indexDocument = XmlHelper.LoadXmlFile(referencedIndexFilePath, DtdProcessing.Ignore, _engine.GetVariable("r_offline_validation", false), Path.Combine(_engine.Config.ConfigPath, "DTD", "UriMappings.xml"));
                        namespaceManager = new XmlNamespaceManager(indexDocument!.NameTable);
                        XmlHelper.SetNamespaces(namespaceManager, indexDocument);
                    }
                    catch
                    {
                        indexDocument = null;
                    }
                }

                if (indexDocument == null)
                {
                    _logger.LogError("{0} : {1} ({2}) at {3} : {4}", action.Activity.Name, _engine.Localization.Get("i18n_txt_rpt_xmlanalysis_ref_index_file_not_loaded"), modifiedFile.Substring(0, splitPos), _engine.RemoveAppPathFromPath(xmlFileName), leafNodeDescription);
                    continue;
                }


                // determine dtd version
                var indexFileVersion = "";
                // The same version XPath is applied to the referenced index, and its result is
                // compared with currentVersion in cross-node mode.
                var indexFileVersionNode = indexDocument.SelectSingleNode(versionXPath);
                if (indexFileVersionNode != null)
                    indexFileVersion = indexFileVersionNode!.Value;
                var indexFileDoctype = indexDocument.DocumentElement!.Name;


                // The leaf ID is inserted into the XPath, which returns the first leaf anywhere in
                // the referenced index with that ID.
                var referencedLeaf =
                    indexDocument.SelectSingleNode($"//xxx:leaf[@ID='{referencedLeafId}']", namespaceManager);
                if (referencedLeaf == null)
                {
                    _logger.LogError("{0} : {1} ({2}) at {3} : {4} - {5}", action.Activity.Name, _engine.Localization.Get("i18n_txt_rpt_xmlanalysis_ref_leaf_not_found"), modifiedFile.Substring(0, splitPos), _engine.RemoveAppPathFromPath(xmlFileName), modifiedFile, leafNodeDescription);
                    continue;
                }

                var href = "";

                try
                {
                    // A missing attribute collection or xlink:href attribute throws here; the
                    // exception is swallowed and href stays empty, which is logged below.
                    href = referencedLeaf!.Attributes!.GetNamedItem("xlink:href")!.Value;
                }
                catch
                {
                    // ignored
                }

                if (href.Length <= 0)
                {
                    _logger.LogError("{0} : {1} ({2}) at {3} : {4}", action.Activity.Name, _engine.Localization.Get("i18n_txt_rpt_xmlanalysis_ref_file_no_content"), modifiedFile.Substring(0, splitPos), _engine.RemoveAppPathFromPath(xmlFileName), leafNodeDescription);
                    continue;
                }


                // The referenced index folder, without a trailing separator; href is resolved
                // relative to it.
                var currentSubmissionRootFolder = referencedIndexFilePath.Substring(0, referencedIndexFilePath.LastIndexOf(Path.DirectorySeparatorChar));
                // Checksum mode ends the leaf's processing in every case, including when an
                // exception is thrown.
                if (checkMode.Equals(LocalDef.MODE_IDENTICAL_CHECKSUMS))
                {
                    href = _backboneManager.BuildFullPath(currentSubmissionRootFolder, href, false);

                    try
                    {
                        // Study-tagging files are exempt. The pattern requires a separator,
                        // "stf-", one or more name characters and ".xml" at the end, so
                        // "m5/53/stf-abc1.xml" is skipped.
                        if (!string.IsNullOrEmpty(href) && !StfXmlRegex().IsMatch(href))
                        {
                            // A finding is raised only when both checksum attributes are equal and
                            // non-empty; two missing checksums compare equal as "" but are not
                            // reported.
                            var m1ChecksumCurrent = XmlHelper.GetXmlValue(leafNode, "@checksum", "");
                            var m1ChecksumPrevious = XmlHelper.GetXmlValue(referencedLeaf, "@checksum", "");
                            if (m1ChecksumCurrent.Equals(m1ChecksumPrevious) && !string.IsNullOrEmpty(m1ChecksumCurrent))
                            {
                                _engine.Reporting.AddFinding(action, null, null,
                                    _engine.Localization.AddWrapper("i18n_txt_rpt_modified_leaf_has_identical_content"), false, false,
                                    false,
                                    _engine.RemoveAppPathFromPath(xmlFileName) + " : " + modifiedFile + " - " +
                                    leafNodeDescription);
                            }
                        }

                        continue;
                    }
                    catch
                    {
                        continue;
                    }
                }

                // This path is built with true as the third argument, unlike the checksum branch,
                // and it feeds both the study-file check and the later branches.
                href = _backboneManager.BuildFullPath(currentSubmissionRootFolder, href, true);
                if (checkMode.Equals(LocalDef.MODE_STF_LEAF_MODIFYING_NON_STF_LEAF))
                {
                    try
                    {
                        if (!string.IsNullOrEmpty(href))
                        {
                            // The target of the referenced leaf is loaded as XML and must have an
                            // ectd:study root element. A null document throws, and the catch
                            // reports the same finding; an empty href reports nothing.
                            var referencedDocument = _engine.GetXmlDocument(href, parseDtd);
                            var referencedNamespaceMgr = _engine.GetXmlNameSpaceManager(href, parseDtd);
                            if (referencedDocument!.SelectSingleNode("ectd:study", referencedNamespaceMgr) == null)
                            {
                                _engine.Reporting.AddFinding(action, null, null,
                                    _engine.Localization.AddWrapper("i18n_txt_rpt_modified_leaf_is_not_an_stf_leaf"), false,
                                    false,
                                    false,
                                    _engine.RemoveAppPathFromPath(xmlFileName) + " : " + modifiedFile + " - " +
                                    leafNodeDescription);
                            }
                        }

                        continue;
                    }
                    catch
                    {
                        _engine.Reporting.AddFinding(action, null, null,
                            _engine.Localization.AddWrapper("i18n_txt_rpt_modified_leaf_is_not_an_stf_leaf"), false,
                            false,
                            false, _engine.RemoveAppPathFromPath(xmlFileName) + " : " + modifiedFile  + " - " +
                                            leafNodeDescription);
                        continue;
                    }
                }
                
                // StartsWith lets every mode that begins with the cross-node constant enter here;
                // the regional variants are told apart inside IsValidCrossNodeOperation.
                if (checkMode.StartsWith(LocalDef.MODE_CROSS_NODE_REFERENCE))
                {
                    var differsAt = "";

                    // determine if dtd/schema version has changed
                    var hasDtdSchemaVersionChanged = !currentVersion.Equals(indexFileVersion) && leafNode.SelectSingleNode("@operation")?.Value is { } leafOperation && exceptionalOperations.Contains(leafOperation) && currentDoctype.Equals(indexFileDoctype);
                    // The description filled into differsAt is not used in this mode; the finding
                    // text is fixed.
                    if (!IsValidCrossNodeOperation(leafNode, referencedLeaf, checkMode, hasDtdSchemaVersionChanged, backboneKey, ref differsAt))
                    {
                        _engine.Reporting.AddFinding(action, null, null,
                            _engine.Localization.AddWrapper("i18n_txt_rpt_cross_node_operation"), false,
                            false,
                            false,
                            _engine.RemoveAppPathFromPath(xmlFileName) + " : " + modifiedFile + " - " +
                            leafNodeDescription);
                    }
                }
                else if (checkMode.Equals(LocalDef.MODE_META_DATA_CHANGE))
                {
                    // Metadata mode skips the path comparison and only checks ancestor attributes.
                    var differsAt = "";
                    if (!IsValidCrossNodeOperation(leafNode, referencedLeaf, checkMode, false, "", ref differsAt, true))
                    {
                        // The variable is overwritten for each failing leaf, so after the loop it
                        // holds the last difference found; the same text becomes the finding
                        // message.
                        _engine.SetVariable("r_metadata_changed_at", differsAt);
                        _engine.Reporting.AddFinding(action, null, null,
                            differsAt, false,
                            false,
                            false,
                            _engine.RemoveAppPathFromPath(xmlFileName) + " : " + modifiedFile + " - " +
                            leafNodeDescription);
                    }
                }
            }
        }

        /// <summary>
        ///     Valid operations:
        ///     (With relocate function, this will be obsolete)
        ///     Modify: all metadata in structure.xml will remain the same
        ///     New: changed ProductName/StudyName, titles, etc.
        ///     Delete: obsolete (administrative error and duplicates)
        ///     Cross-Node Reference: obsolete (move operations due to CTD re-organization)
        /// </summary>
        private bool IsValidCrossNodeOperation(XmlNode nCurrent, XmlNode nPrevious, string checkMode, bool isException, string backboneId, ref string differsAt, bool checkMetadataOnly = false)
        {
            // Returns true when the move is acceptable. Unless only metadata is checked, the node
            // paths of both leaves' parents are compared first, and only after they agree are the
            // ancestor attributes compared.
            if (!checkMetadataOnly)
            {
                string leafPathNew = XmlHelper.GetLeafPath(nCurrent.ParentNode, false),
                    leafPathOld = XmlHelper.GetLeafPath(nPrevious.ParentNode, false);


                // EU 11/10 cuts each path at its first "/node-extension", so
                // "/a/b/node-extension/x" becomes "/a/b" and leaves in any extension under the
                // same node count as one place. The test is > 0, so a match at index 0 is not cut.
                if (checkMode.Equals(LocalDef.MODE_CROSS_NODE_REFERENCE_EU_11_10))
                {
                    if (leafPathNew.IndexOf("/node-extension", StringComparison.Ordinal) > 0)
                        leafPathNew = leafPathNew.Substring(0, leafPathNew.IndexOf("/node-extension", StringComparison.Ordinal));

                    if (leafPathOld.IndexOf("/node-extension", StringComparison.Ordinal) > 0)
                        leafPathOld = leafPathOld.Substring(0, leafPathOld.IndexOf("/node-extension", StringComparison.Ordinal));
                }

                // BP2 compares only the node-extension tails, and only when both paths share the
                // same base before the extension.
                if (checkMode.Equals(LocalDef.MODE_CROSS_NODE_REFERENCE_EU_11_BP2))
                {
                    var backupLeafPathNew = leafPathNew;
                    var backupLeafPathOld = leafPathOld;
                    if (leafPathNew.IndexOf("/node-extension", StringComparison.Ordinal) > 0)
                        backupLeafPathNew = leafPathNew.Substring(0, leafPathNew.IndexOf("/node-extension", StringComparison.Ordinal));

                    if (leafPathOld.IndexOf("/node-extension", StringComparison.Ordinal) > 0)
                        backupLeafPathOld = leafPathOld.Substring(0, leafPathOld.IndexOf("/node-extension", StringComparison.Ordinal));

                    // Neither path contains a node extension, so the leaf is accepted here without
                    // the attribute checks.
                    if (leafPathNew.Equals(backupLeafPathNew) && leafPathOld.Equals(backupLeafPathOld))
                        return true;

                    // Different bases before the extension are accepted too.
                    if (!backupLeafPathNew.Equals(backupLeafPathOld))
                        return true;

                    // Same base: for "/m1/node-extension/A" against "/m1/node-extension/B", the
                    // remaining paths are "/node-extension/A" and "/node-extension/B", which
                    // differ and go on to the mismatch handling.
                    if (leafPathNew.IndexOf("/node-extension", StringComparison.Ordinal) > 0)
                        leafPathNew = leafPathNew.Substring(leafPathNew.IndexOf("/node-extension", StringComparison.Ordinal));

                    if (leafPathOld.IndexOf("/node-extension", StringComparison.Ordinal) > 0)
                        leafPathOld = leafPathOld.Substring(leafPathOld.IndexOf("/node-extension", StringComparison.Ordinal));
                }

                // On a path mismatch, both full paths are logged, the exceptions are tried, and
                // the result is otherwise false.
                if (!leafPathNew.Equals(leafPathOld))
                {
                    _logger.LogInformation(XmlHelper.GetLeafPath(nCurrent.ParentNode, false, true));
                    _logger.LogInformation(XmlHelper.GetLeafPath(nPrevious.ParentNode, false, true));

                    // user exceptions
                    if (isException && !checkMode.Equals(LocalDef.MODE_CROSS_NODE_REFERENCE_EU_11_BP2) && !checkMode.Equals(LocalDef.MODE_CROSS_NODE_REFERENCE_CH_11_10))
                    {
                        // check if cross-node-reference due to DTD/schema version change

                        try
                        {
                            // General exception, not for BP2 or CH 11/10: the old path is cut at
                            // its node extension and looked up as an item element attribute in the
                            // naming file; when no item matches, the move is attributed to a DTD
                            // or schema change and accepted.
                            if (leafPathOld.IndexOf("/node-extension", StringComparison.Ordinal) > 0)
                                leafPathOld = leafPathOld.Substring(0, leafPathOld.IndexOf("/node-extension", StringComparison.Ordinal));
                            var namingFile = _backboneManager.LoadValidatorNamingFile(backboneId);
                            if (namingFile.SelectNodes("//item[@element='" + leafPathOld + "']")!.Count == 0)
                            {
                                _logger.LogInformation("Previous XPath no longer in the DTD/Schema. Therefore we ignore the cross-referencing.");
                                return true;
                            }
                        }
                        catch (Exception ex)
                        {
                            // Any error while loading or querying the naming file also accepts the
                            // move.
                            _logger.LogError(ex, "Relocate/cross-reference: Error loading or using naming file");
                            return true;
                        }
                    }

                    // CH 11/10 exception: mappings for the region whose id equals the backbone key
                    // rewrite the old path, old to new, in document order, so later mappings see
                    // earlier replacements. The move is accepted if the rewritten path equals the
                    // new one.
                    if (isException && checkMode.Equals(LocalDef.MODE_CROSS_NODE_REFERENCE_CH_11_10))
                    {
                        try
                        {
                            // If the mapping file or the region is missing, nothing is rewritten
                            // and the result falls through to false.
                            if (File.Exists(Path.Combine(_engine.Config.ConfigPath, "DTD", "mappings.xml")))
                            {
                                var mappingFile = new XmlDocument();
                                mappingFile.Load(Path.Combine(_engine.Config.ConfigPath, "DTD", "mappings.xml"));
                                var mappingList = mappingFile.SelectSingleNode("//region[@id='" + backboneId + "']");
                                if (mappingList != null)
                                {
                                    foreach (XmlNode mappingNode in mappingList.SelectNodes("mapping")!)
                                    {
                                        leafPathOld = leafPathOld.Replace(mappingNode!.Attributes!["old"]!.Value, mappingNode!.Attributes!["new"]!.Value);
                                    }

                                    if (leafPathNew.Equals(leafPathOld))
                                        return true;
                                }


                            }
                        }
                        catch (Exception ex)
                        {
                            // As with the naming file, an error here accepts the move.
                            _logger.LogError(ex, "Relocate/cross-reference: Error loading or using mapping file");
                            return true;
                        }
                    }

                    return false;
                }

                // With equal paths, BP2 and CH 11/10 accept immediately and skip the attribute
                // comparison; the other modes go on to it.
                if (checkMode.Equals(LocalDef.MODE_CROSS_NODE_REFERENCE_EU_11_BP2) || checkMode.Equals(LocalDef.MODE_CROSS_NODE_REFERENCE_CH_11_10))
                    return true;
            }


            // check some metadata for "named items"
            if (!CompareAttributes(nCurrent, nPrevious, "m1-galenic-form", "name", ref differsAt)) return false;


            // The checks run in a fixed order, starting with m1-galenic-form above, and stop at
            // the first difference, so differsAt describes only that one.
            if (!CompareAttributes(nCurrent, nPrevious, "specific", "country", ref differsAt)) return false;
            if (!CompareAttributes(nCurrent, nPrevious, "pi-doc", "country", ref differsAt)) return false;
            if (!CompareAttributes(nCurrent, nPrevious, "pi-doc", "xml:lang", ref differsAt)) return false;
            if (!CompareAttributes(nCurrent, nPrevious, "pi-doc", "type", ref differsAt)) return false;
            if (!CompareAttributes(nCurrent, nPrevious, "m2-3-s-drug-substance", "substance", ref differsAt)) return false;
            if (!CompareAttributes(nCurrent, nPrevious, "m2-3-s-drug-substance", "manufacturer", ref differsAt)) return false;
            if (!CompareAttributes(nCurrent, nPrevious, "m2-3-p-drug-product", "product-name", ref differsAt)) return false;
            if (!CompareAttributes(nCurrent, nPrevious, "m2-3-p-drug-product", "dosageform", ref differsAt)) return false;
            if (!CompareAttributes(nCurrent, nPrevious, "m2-3-p-drug-product", "manufacturer", ref differsAt)) return false;

            // Module 2 drug substance and drug product identity, then the clinical efficacy
            // indication.
            if (!CompareAttributes(nCurrent, nPrevious, "m2-7-3-summary-of-clinical-efficacy", "indication", ref differsAt)) return false;


            // Module 3 substance, product, excipient and appendix attributes follow the same
            // pattern as module 2.
            if (!CompareAttributes(nCurrent, nPrevious, "m3-2-s-drug-substance", "substance", ref differsAt)) return false;
            if (!CompareAttributes(nCurrent, nPrevious, "m3-2-s-drug-substance", "manufacturer", ref differsAt)) return false;
            if (!CompareAttributes(nCurrent, nPrevious, "m3-2-p-drug-product", "product-name", ref differsAt)) return false;
            if (!CompareAttributes(nCurrent, nPrevious, "m3-2-p-drug-product", "dosageform", ref differsAt)) return false;
            if (!CompareAttributes(nCurrent, nPrevious, "m3-2-p-drug-product", "manufacturer", ref differsAt)) return false;
            if (!CompareAttributes(nCurrent, nPrevious, "m3-2-p-4-control-of-excipients", "excipient", ref differsAt)) return false;
            if (!CompareAttributes(nCurrent, nPrevious, "m3-2-a-1-facilities-and-equipment", "manufacturer", ref differsAt)) return false;
            if (!CompareAttributes(nCurrent, nPrevious, "m3-2-a-1-facilities-and-equipment", "substance", ref differsAt)) return false;
            if (!CompareAttributes(nCurrent, nPrevious, "m3-2-a-1-facilities-and-equipment", "dosageform", ref differsAt)) return false;
            if (!CompareAttributes(nCurrent, nPrevious, "m3-2-a-1-facilities-and-equipment", "product-name", ref differsAt)) return false;
            if (!CompareAttributes(nCurrent, nPrevious, "m3-2-a-2-adventitious-agents-safety-evaluation", "manufacturer", ref differsAt)) return false;
            if (!CompareAttributes(nCurrent, nPrevious, "m3-2-a-2-adventitious-agents-safety-evaluation", "substance", ref differsAt)) return false;
            if (!CompareAttributes(nCurrent, nPrevious, "m3-2-a-2-adventitious-agents-safety-evaluation", "dosageform", ref differsAt)) return false;
            if (!CompareAttributes(nCurrent, nPrevious, "m3-2-a-2-adventitious-agents-safety-evaluation", "product-name", ref differsAt)) return false;
            if (!CompareAttributes(nCurrent, nPrevious, "m5-3-5-reports-of-efficacy-and-safety-studies", "indication", ref differsAt)) return false;

            // Reached when paths are acceptable and no listed attribute differs, or when the
            // leaves have none of these ancestors.
            return true;
        }

        /// <summary>
        /// Finds an ancestor element with the given local name above each leaf, ignoring its
        /// namespace, and compares one attribute. It returns false and writes a description into
        /// changed when the attribute was added, removed or altered.
        /// </summary>
        private bool CompareAttributes(XmlNode nCurrent, XmlNode nPrevious, string ancestorName, string attributeName, ref string changed, string subNode = null)
        {
            var mCurrent = nCurrent.SelectSingleNode($"ancestor::*[local-name()='{ancestorName}']");
            var mPrevious = nPrevious.SelectSingleNode($"ancestor::*[local-name()='{ancestorName}']");

            // When subNode is given and both ancestors exist, the comparison moves to that child
            // of each.
            if (subNode != null && mCurrent != null && mPrevious != null)
            {
                mCurrent = mCurrent.SelectSingleNode(subNode);
                mPrevious = mPrevious.SelectSingleNode(subNode);
            }

            // If either leaf lacks the ancestor, for example because only one sits under
            // m3-2-p-drug-product, nothing is compared and the result is true.
            if (mCurrent != null && mPrevious != null)
            {
                // EMEA vs. EMA
                if (mCurrent.Attributes[attributeName] != null && !string.IsNullOrEmpty(mCurrent.Attributes[attributeName].Value) && mPrevious.Attributes[attributeName] == null)
                {
                    // Added: the attribute has a non-empty value now and was absent before, giving
                    // for example "country: [] / [de]". An empty current value with no previous
                    // attribute passes.
                    changed = attributeName + ": [] / [" + mCurrent.Attributes[attributeName].Value + "]";
                    return false;
                }

                if (mCurrent.Attributes[attributeName] == null && mPrevious.Attributes[attributeName] != null && !string.IsNullOrEmpty(mPrevious.Attributes[attributeName].Value))
                {
                    // Removed: the attribute had a non-empty value before and is absent now,
                    // giving "country: [de] / []".
                    changed = attributeName + ": [" + mPrevious.Attributes[attributeName].Value + "] / []";
                    return false;
                }

                if (mCurrent.Attributes[attributeName] != null && mPrevious.Attributes[attributeName] != null)
                {
                    var valueOfCurrent = mCurrent.Attributes[attributeName].Value;
                    var valueOfPrevious = mPrevious.Attributes[attributeName].Value;
                    // The values are compared with ordinal, case-sensitive equality, so "DE" and
                    // "de" count as a change.
                    if (!valueOfCurrent.Equals(valueOfPrevious))
                    {
                        if (attributeName.Equals("country"))
                        {
                            // Only the rename from "emea" to "ema" in a country attribute is
                            // tolerated; the reverse direction is reported.
                            if (valueOfCurrent.Equals("ema") && valueOfPrevious.Equals("emea"))
                                return true;
                        }

                        // For example "pi-doc/type value has been changed ('spc' / 'pl')", with
                        // the previous value first; the middle phrase comes from localization,
                        // with a default text.
                        changed = ancestorName + "/" + attributeName + " " + _engine.Localization.AddWrapperWithDefault("i18n_txt_rpt_value_has_been_changed", "value has been changed") + " ('" + valueOfPrevious + "' / '" + valueOfCurrent + "')";
                        return false;
                    }
                }
            }

            // The attribute is absent on both sides, or both values are equal.
            return true;
        }

        /// <summary>
        /// Matches paths that end in a slash or backslash, "stf-", one or more name characters and
        /// ".xml"; the checksum mode uses it to exempt study-tagging files.
        /// </summary>
        [GeneratedRegex(@"[\\/]stf-[A-Za-z0-9-_]+\.xml$")]
        private static partial Regex StfXmlRegex();
    }
}
