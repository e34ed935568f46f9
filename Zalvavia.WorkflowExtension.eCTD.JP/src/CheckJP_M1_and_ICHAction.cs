/*
 * Checks the lifecycle consistency of a submission's index files across every sequence from 0000
 * up to the current one, and reports findings through the workflow engine. Execute resolves the
 * parameters and calls CheckCumulativeCompleteness. That method resets the shared static
 * dictionary WorkflowExtensionEctdJp.DictLifeCycleDocumentList, then has BuildDocumentList walk
 * the sequences in ascending order, filling the dictionary with entries keyed "id;;href" and
 * checking each modifying operation against them. The later checks, for leaf-ID uniqueness and for
 * earlier documents missing from the current index, only read that dictionary, so they must run
 * after BuildDocumentList. Index files whose path contains "jp-regional-index.xml" are read
 * through jp:content-block/jp:doc-content elements, and all others through leaf elements.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.eCTD.JP
{
    /// <summary>
    /// Workflow Action CheckCumulativeCompleteness
    /// </summary>
    public class CheckJP_M1_and_ICHAction : IWorkflowExtensionAction
    {
        #region properties

        /// <summary>
        /// Names of the parameters Execute reads; suppress_past_findings is optional and counts as
        /// true when it is missing or empty.
        /// </summary>
        public IEnumerable<string> Parameters { get; } = new HashSet<string>
        {
            "xml_file",
            "suppress_past_findings"
        };
        public string Id => ActionIds.CheckJP_M1_and_ICH.ToString();

        public string Category => "eCTD";
        public string Subject => "JP";
        public string Name => "Check cumulative completeness";
        public string LicenseKey => "JP_eCTD";

        #endregion properties

        /// <summary>
        /// Used for variables, XML loading, progress text, localization and reporting findings.
        /// </summary>
        private readonly IWorkflowEngine _engine;
        /// <summary>
        /// Locates each sequence's index file, builds full paths and tells whether an href lies in
        /// a given sequence folder.
        /// </summary>
        private readonly IBackboneManager _backboneManager;

        public CheckJP_M1_and_ICHAction(IWorkflowEngine engine, IBackboneManager backboneManager)
        {
            _engine = engine;
            _backboneManager = backboneManager;
        }

        /// <summary>
        /// Execute the Workflow action
        /// </summary>
        public void Execute(IWorkflowAction action, IActionParameters parameters)
        {
            string strCurrentIndexFile = parameters.GetParameterResolved("xml_file");

            // The default value and the explicit empty check both make a missing or blank
            // parameter mean true, so past findings are suppressed unless the parameter says
            // otherwise.
            string suppressPastFindingsParam = parameters.GetParameterResolved("suppress_past_findings", defaultValue: "true");
            if (string.IsNullOrEmpty(suppressPastFindingsParam))
                suppressPastFindingsParam = "true";
            bool suppressPastFindings = _engine.BoolFromString(suppressPastFindingsParam);

            CheckCumulativeCompleteness(action, strCurrentIndexFile, suppressPastFindings);
        }

    
        /// <summary>
        /// Runs the cumulative checks only for a numeric sequence that differs from the initial
        /// one. With suppressPastFindings true, the completeness check runs once here against the
        /// current index file; otherwise BuildDocumentList runs it after each sequence.
        /// </summary>
        private void CheckCumulativeCompleteness(IWorkflowAction action, string strCurrentIndexFile, bool suppressPastFindings = false)
        {
            string initialApplicationSequence = _engine.GetVariable<string>("r_app_sequence_initial");
            string applicationSequence = _engine.GetVariable<string>("r_app_sequence");
            //process only for sequence 0001..
            if (applicationSequence.Equals(initialApplicationSequence))
                return;
            //number of sequence must be numeric
            if (!_engine.IsNumeric(applicationSequence))
                return;

            // The dictionary is static shared state, and it is replaced with a fresh instance on
            // every run so entries from an earlier run or another index file do not leak into this
            // check.
            WorkflowExtensionEctdJp.DictLifeCycleDocumentList = new Dictionary<string, PropertiesLCM>();
             
            BuildDocumentList(action, strCurrentIndexFile, suppressPastFindings);

            // Leaf-ID uniqueness is checked only for non-regional index files, and only after
            // BuildDocumentList has filled the dictionary it reads.
            if (!strCurrentIndexFile.Contains("jp-regional-index.xml"))
            {
                // Find double leaf ids in different files
                CheckUniquenessOfLeafIds(action, strCurrentIndexFile, suppressPastFindings);
            }

            // When past findings are suppressed, BuildDocumentList skips its per-sequence
            // completeness calls, so the check is made once here for the current index file.
            if (suppressPastFindings)
                CheckCompletenessOfCurrentSequence(action, strCurrentIndexFile);
        }


        /// <summary>
        /// Replays the lifecycle of every sequence from 0000 to r_app_sequence into the shared
        /// dictionary. 'new' documents are added under their id;;href key, modifying operations are
        /// matched to an earlier entry through their modified reference, and superseded entries are
        /// marked with the operation 'xxxxxx'. Sequences are visited in ascending order, so a
        /// modification can only find entries from an earlier sequence or the same one.
        /// </summary>
        private void BuildDocumentList(IWorkflowAction action, string strCurrentIndexFile, bool suppressPastFindings = false)
        {
            string strIndexFile;
            XmlDocument xmldocIndex;
            XmlNamespaceManager nsmgr;

            int count;
            // A non-numeric r_app_sequence ends the method with nothing added, which leaves the
            // dictionary empty.
            if (!int.TryParse(_engine.GetVariable<string>("r_app_sequence"), out count))
                return;

            // The bound is inclusive: for r_app_sequence "0003", i runs 0, 1, 2, 3 and is
            // formatted as "0000" to "0003" for the progress text and the index lookup.
            for (var i = 0; i <= count; i++)
            {
                //Execution of the main functionality
                _engine.SetProgressText(action, new Progress { Total = count, Message = i.ToString("0000"), Current = i });
                strIndexFile = _backboneManager.GetSpecifiedIndexFile(i.ToString("0000"), strCurrentIndexFile);
                // An empty path means the backbone manager returned no index file for that
                // sequence, and the sequence is skipped without a finding.
                if (strIndexFile.Length == 0)
                    continue;

                xmldocIndex = _engine.GetXmlDocument(strIndexFile);
                nsmgr = _engine.GetXmlNameSpaceManager(strIndexFile);
                if (xmldocIndex == null || nsmgr == null)
                {
                    _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rpt_cannot_load_index_file"), true, false, false, strIndexFile);
                    continue;
                }

                XmlNodeList nodes;
                // The element selection is chosen by the current index file's name, not by the
                // sequence's own file, so every sequence is read the same way.
                if (strCurrentIndexFile.Contains("jp-regional-index.xml"))
                {
                    //process files of the descending nodes
                    nodes = xmldocIndex.SelectNodes("//jp:content-block[substring(@param|@jp:param,1,1)='m']/jp:doc-content", nsmgr);
                }
                else
                {
                    //process files of the descending nodes
                    nodes = xmldocIndex.SelectNodes("//xxx:leaf", nsmgr);
                }
                if (nodes == null)
                    continue;
                foreach (XmlNode node in nodes)
                {

                    // Passing true selects the prefixed title element for leaf nodes; regional
                    // nodes ignore this argument.
                    PropertiesLCM proLCDocument = CreateLifeCycleProperties(node, nsmgr, strCurrentIndexFile, true);

                    // The operation is compared case-insensitively, so 'NEW' also counts as a new
                    // document.
                    if (proLCDocument.Operation.Equals("new", StringComparison.OrdinalIgnoreCase))
                    {
                        // add to dictionary
                        if (!WorkflowExtensionEctdJp.DictLifeCycleDocumentList.ContainsKey(proLCDocument.Id + ";;" + proLCDocument.Href))
                        {
                            // The key is the leaf ID and href joined with ';;', for example
                            // "L1;;m2/a.pdf"; later methods split it back at the first ';;'.
                            WorkflowExtensionEctdJp.DictLifeCycleDocumentList.Add(proLCDocument.Id + ";;" + proLCDocument.Href, proLCDocument);
                            // A document first seen as new must have its file in the folder of the
                            // sequence that introduces it; the entry stays in the dictionary even
                            // when this check fails.
                            if (!_backboneManager.IsFileInSequenceFolder(proLCDocument.Href, i, strCurrentIndexFile))
                            {
                                WorkflowExtensionEctdJp.AddFindingCumulativeJp(_engine, action, suppressPastFindings, strCurrentIndexFile, true, $"{proLCDocument.Title}: {proLCDocument.Href} - {_engine.Localization.AddWrapper("i18n_txt_jp_rpt_href_must_point_to_current_seq")}");
                            }
                        }
                        else
                        {
                            // A repeat of an already known new entry is a cumulative listing of an
                            // earlier document, so its file must not lie in the folder of the
                            // sequence being read, and its properties must match the first
                            // listing.
                            if (_backboneManager.IsFileInSequenceFolder(proLCDocument.Href, i, strCurrentIndexFile))
                            {
                                WorkflowExtensionEctdJp.AddFindingCumulativeJp(_engine, action, suppressPastFindings, strCurrentIndexFile, true, $"{proLCDocument.Title}: {proLCDocument.Href} - {_engine.Localization.AddWrapper("i18n_txt_jp_rpt_href_must_not_point_to_current_seq")}");
                            }
                            CompareLCMProperties(action, strIndexFile, proLCDocument, WorkflowExtensionEctdJp.DictLifeCycleDocumentList[proLCDocument.Id + ";;" + proLCDocument.Href], suppressPastFindings);
                        }
                    }
                    else
                    {
                        // operation is "append","revise","replace","delete"
                        // process all modifying operations     
                        string strCheckId = ResolveReference(proLCDocument.Modified, strIndexFile, proLCDocument.Id);
                        // This takes the part before ';;', which is the resolved leaf ID rather
                        // than an href. It also equals the leaf's own ID whenever ResolveReference
                        // falls back, so an unresolvable modified reference yields this finding as
                        // well.
                        string strCheckIdHREF = strCheckId.Substring(0, strCheckId.IndexOf(";;"));
                        if (strCheckIdHREF.Equals(proLCDocument.Id) && !strCurrentIndexFile.Contains("jp-regional-index.xml"))
                        {
                            WorkflowExtensionEctdJp.AddFindingCumulativeJp(_engine, action, suppressPastFindings, strIndexFile, true, $"{proLCDocument.Title}: {proLCDocument.Href} - {_engine.Localization.AddWrapper("i18n_txt_jp_rpt_lcm_leaf_id_identical_to_previous")}");
                        }
                        // The modified reference must name an entry already collected from this
                        // sequence or an earlier one.
                        if (!WorkflowExtensionEctdJp.DictLifeCycleDocumentList.ContainsKey(strCheckId))
                        {
                            WorkflowExtensionEctdJp.AddFindingCumulativeJp(_engine, action, suppressPastFindings, strIndexFile, true, $"{proLCDocument.Title}: {proLCDocument.Modified} - {_engine.Localization.AddWrapper("i18n_txt_jp_rpt_lcm_modified_not_existing")}");
                        }
                        else
                        {
                            // A cumulative repetition of an already recorded modification is
                            // recognised by its identical properties and skipped, so it is not
                            // treated as a second modification.
                            if (WorkflowExtensionEctdJp.DictLifeCycleDocumentList.ContainsKey(proLCDocument.Id + ";;" + proLCDocument.Href))
                            {
                                // primarily compare the previously processed data record if ID and references (xlink:href/modified-file) are identical
                                if (IdenticalLeafs(proLCDocument, WorkflowExtensionEctdJp.DictLifeCycleDocumentList[proLCDocument.Id + ";;" + proLCDocument.Href]))
                                {
                                    // if both LCM data are identical -> nothing more to do
                                    continue;
                                }
                            }
                            // 'xxxxxx' marks an entry that an earlier revise, replace or delete
                            // has superseded; modifying such an entry, or a deleted one, again is
                            // reported.
                            if (WorkflowExtensionEctdJp.DictLifeCycleDocumentList[strCheckId].Operation.Equals("delete", StringComparison.OrdinalIgnoreCase) ||
                                WorkflowExtensionEctdJp.DictLifeCycleDocumentList[strCheckId].Operation.Equals("xxxxxx", StringComparison.OrdinalIgnoreCase))
                            {
                                WorkflowExtensionEctdJp.AddFindingCumulativeJp(_engine, action, suppressPastFindings, strIndexFile, true, $"{proLCDocument.Title}: {proLCDocument.Modified} - {_engine.Localization.AddWrapper("i18n_txt_jp_rpt_lcm_modified_already_gone")}");
                            }
                            else
                            {
                                // Append never marks its target. Other operations mark it with
                                // 'xxxxxx' under the condition below, which takes it out of the
                                // completeness check and makes further modifications of it a
                                // finding.
                                if (!proLCDocument.Operation.Equals("append", StringComparison.OrdinalIgnoreCase))
                                    if (!ResolveReference(proLCDocument.Modified, strIndexFile, proLCDocument.Id).Equals(proLCDocument.Href) ||
                                        proLCDocument.Operation.Equals("delete", StringComparison.OrdinalIgnoreCase))
                                    {
                                        WorkflowExtensionEctdJp.DictLifeCycleDocumentList[ResolveReference(proLCDocument.Modified, strIndexFile, proLCDocument.Id)].Operation = "xxxxxx";
                                    }

                                if (!proLCDocument.Href.Length.Equals(0) && !proLCDocument.Operation.Equals("delete", StringComparison.OrdinalIgnoreCase))
                                {
                                    // docs marked as "delete" may not have any references
                                    // id/xhref must be unique in sequence
                                    if (!WorkflowExtensionEctdJp.DictLifeCycleDocumentList.ContainsKey(proLCDocument.Id + ";;" + proLCDocument.Href))
                                    {
                                        // href must point to current seq
                                        if (_backboneManager.IsFileInSequenceFolder(proLCDocument.Href, i, strCurrentIndexFile))
                                        {
                                            // Only a modifying leaf whose file lies in the
                                            // sequence being read becomes a new entry, so later
                                            // sequences can modify it in turn.
                                            WorkflowExtensionEctdJp.DictLifeCycleDocumentList.Add(proLCDocument.Id + ";;" + proLCDocument.Href, proLCDocument);
                                        }
                                        else
                                        {
                                            WorkflowExtensionEctdJp.AddFindingCumulativeJp(_engine, action, suppressPastFindings, strIndexFile, true, $"{proLCDocument.Title}: {proLCDocument.Href} - {_engine.Localization.AddWrapper("i18n_txt_jp_rpt_lcm_href_must_be_in_current_sequ")}");
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                // Without suppression, completeness is checked after each sequence against that
                // sequence's own index file, so findings for past sequences are reported too.
                if (!suppressPastFindings)
                    CheckCompletenessOfCurrentSequence(action, strIndexFile);
            }
        }


        /// <summary>
        /// Reports each collected entry whose file is outside the current sequence folder, is not
        /// marked superseded and has no matching node in the given index file, meaning an earlier
        /// document still in force is missing from the listing. The folder tested is always the one
        /// for r_app_sequence, whatever index file is passed. Neither caller passes
        /// suppressPastFindings, so it stays false.
        /// </summary>
        private void CheckCompletenessOfCurrentSequence(IWorkflowAction action, string strCurrentIndexFile, bool suppressPastFindings = false)
        {
            foreach (KeyValuePair<string, PropertiesLCM> entry in WorkflowExtensionEctdJp.DictLifeCycleDocumentList)
            {
                // The href is the part of the key after the first ';;', so "L1;;m2/a.pdf" gives
                // "m2/a.pdf"; r_app_sequence falls back to "0000" and is converted to an int, so
                // "0004" becomes 4.
                if (!_backboneManager.IsFileInSequenceFolder(entry.Key.Substring(entry.Key.IndexOf(";;") + 2), Convert.ToInt32(_engine.GetVariable("r_app_sequence", "0000")), strCurrentIndexFile))
                {
                    if (!entry.Value.Operation.Equals("xxxxxx", StringComparison.OrdinalIgnoreCase))
                    {
                        // The index file is re-read and queried once for each entry that reaches
                        // this point.
                        if (GetLCMPropertiesForDocument(action, strCurrentIndexFile, entry.Key) == null)
                        {
                            // when one or more leafs of a sequence are revised/replaced/deleted,
                            // the cumulative xml must include also these leafs
                            WorkflowExtensionEctdJp.AddFindingCumulativeJp(_engine, action, suppressPastFindings, strCurrentIndexFile, true, $"{entry.Value.Title}: {entry.Key.Substring(entry.Key.IndexOf(";;") + 2)} - {_engine.Localization.AddWrapper("i18n_txt_jp_rpt_lcm_reference_missing_in_current")}");
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Checks a repeated listing of a known entry against the first one: the title always; the
        /// checksum, checksum type, operation and modified reference for new documents; and the
        /// sequence number and operation for all others. Each mismatch is reported as a separate
        /// finding.
        /// </summary>
        private void CompareLCMProperties(IWorkflowAction action, string strCurrentIndexFile, PropertiesLCM propCurrent, PropertiesLCM propPrevious, bool suppressPastFindings = false)
        {
            // compare properties between lifecycle management between cumulative and current sequence
            // titles must match in index and cumulative XML
            if (!propCurrent.Title.Equals(propPrevious.Title))
                WorkflowExtensionEctdJp.AddFindingCumulativeJp(_engine, action, suppressPastFindings, strCurrentIndexFile, true, $"{propCurrent.Title}: {_engine.Localization.AddWrapper("i18n_txt_jp_rpt_lcm_nomatch_title_in_current")}");

            if (propCurrent.Operation.Equals("new", StringComparison.OrdinalIgnoreCase))
            {
                // checksum/checksum-type must be present in index and cumulative XML
                if (!propCurrent.Checksum.Equals(propPrevious.Checksum))
                    WorkflowExtensionEctdJp.AddFindingCumulativeJp(_engine, action, suppressPastFindings, strCurrentIndexFile, true, $"{propCurrent.Title}: {_engine.Localization.AddWrapper("i18n_txt_jp_rpt_lcm_nomatch_checksum_in_current")}");
                // Checksum and title are compared case-sensitively, while checksum type and the
                // modified reference ignore case.
                if (!propCurrent.ChecksumType.ToLower().Equals(propPrevious.ChecksumType.ToLower()))
                    WorkflowExtensionEctdJp.AddFindingCumulativeJp(_engine, action, suppressPastFindings, strCurrentIndexFile, true, $"{propCurrent.Title}: {_engine.Localization.AddWrapper("i18n_txt_jp_rpt_lcm_nomatch_checksumtype_in_current")}");
                // This can fire when the stored entry under the same key came from a modifying
                // operation rather than from a new one.
                if (!propCurrent.Operation.Equals(propPrevious.Operation, StringComparison.OrdinalIgnoreCase))
                    WorkflowExtensionEctdJp.AddFindingCumulativeJp(_engine, action, suppressPastFindings, strCurrentIndexFile, true, $"{propCurrent.Title}: {_engine.Localization.AddWrapper("i18n_txt_jp_rpt_lcm_nomatch_operation")}");
                if (!propCurrent.Modified.Equals(propPrevious.Modified, StringComparison.OrdinalIgnoreCase))
                    WorkflowExtensionEctdJp.AddFindingCumulativeJp(_engine, action, suppressPastFindings, strCurrentIndexFile, true, $"{propCurrent.Title}: {_engine.Localization.AddWrapper("i18n_txt_jp_rpt_lcm_nomatch_modified_not_emtpy")}");
            }
            else
            {
                if (!propCurrent.SequenceNumber.Equals(propPrevious.SequenceNumber))
                    WorkflowExtensionEctdJp.AddFindingCumulativeJp(_engine, action, suppressPastFindings, strCurrentIndexFile, true, $"{propCurrent.Title}: {_engine.Localization.AddWrapper("i18n_txt_jp_rpt_lcm_nomatch_seqnum_in_current")}");
                // The operation is compared only when the earlier entry was not new, and then
                // case-sensitively.
                if (!propPrevious.Operation.Equals("new", StringComparison.OrdinalIgnoreCase))
                    if (!propCurrent.Operation.Equals(propPrevious.Operation))
                        WorkflowExtensionEctdJp.AddFindingCumulativeJp(_engine, action, suppressPastFindings, strCurrentIndexFile, true, $"{propCurrent.Title}: {_engine.Localization.AddWrapper("i18n_txt_jp_rpt_lcm_nomatch_operation_in_current")}");
            }
        }


        /// <summary>
        /// Turns a modified reference into an entry key "id;;href". A reference like
        /// "../0001/index.xml#L7" is split at '#', the file is resolved relative to the folder of
        /// strCurrentIndexFile, element L7 is looked up there, and "L7;;" plus its xlink:href is
        /// returned. A reference with no '#' after its first character, or any failure along the
        /// way, yields currentLeafId + ";;" + the unchanged reference.
        /// </summary>
        private string ResolveReference(string strFileReference, string strCurrentIndexFile, string currentLeafId)
        {
            // Verify whether the file reference points to a file or an object
            string strFileHREF = "";
            string strFileObjRef;
            // A '#' at index 0 gives i == 0 and takes the fallback, just like a reference with no
            // '#'.
            var i = strFileReference.IndexOf('#');
            if (i > 0)
            {
                strFileHREF = strFileReference.Substring(0, i);
                strFileObjRef = strFileReference.Substring(i + 1);
            }
            else
            {
                return currentLeafId + ";;" + strFileReference;
            }
            // A trailing '#' leaves an empty object reference, which reaches the final fallback.
            if (strFileHREF.Length > 0 && strFileObjRef.Length > 0)
            {
                // Path to file is contained in attribute-value
                strFileHREF = strFileHREF.Replace('/', Path.DirectorySeparatorChar);
                strFileHREF = _backboneManager.BuildFullPath(new FileInfo(strCurrentIndexFile).DirectoryName, strFileHREF, true);
                if (string.IsNullOrEmpty(strFileHREF))
                    return currentLeafId + ";;" + strFileReference;
                // DTD processing is enabled because GetElementById only finds elements whose ID
                // attribute is declared with the ID type, and that declaration comes from the DTD.
                XmlDocument xmldocRef = XmlHelper.LoadXmlFile(strFileHREF, DtdProcessing.Parse, false, string.Empty);
                if (xmldocRef == null)
                    return currentLeafId + ";;" + strFileReference;
                XmlNode node = xmldocRef.GetElementById(strFileObjRef);
                if (node == null)
                    return currentLeafId + ";;" + strFileReference;
                try
                {
                    // GetNamedItem matches the qualified name, so the attribute must use the
                    // prefix "xlink". A missing attribute yields null, and the resulting exception
                    // is caught and treated as an empty href.
                    strFileHREF = node.Attributes.GetNamedItem("xlink:href").Value;
                }
                catch
                {
                    strFileHREF = "";
                }
                if (strFileHREF.Length == 0)
                    return currentLeafId + ";;" + strFileReference;
                return strFileObjRef + ";;" + strFileHREF;
            }
            return currentLeafId + ";;" + strFileReference;
        }


        /// <summary>
        /// Compares seven properties ordinally and case-sensitively; the sequence number is not
        /// compared, so two listings that differ only there count as identical.
        /// </summary>
        private bool IdenticalLeafs(PropertiesLCM propCurrent, PropertiesLCM propPrevious)
        {
            if (!propCurrent.Id.Equals(propPrevious.Id))
                return false;
            if (!propCurrent.Href.Equals(propPrevious.Href))
                return false;
            if (!propCurrent.Modified.Equals(propPrevious.Modified))
                return false;
            if (!propCurrent.Operation.Equals(propPrevious.Operation))
                return false;
            if (!propCurrent.Title.Equals(propPrevious.Title))
                return false;
            if (!propCurrent.ChecksumType.Equals(propPrevious.ChecksumType))
                return false;
            if (!propCurrent.Checksum.Equals(propPrevious.Checksum))
                return false;
            return true;
        }


        /// <summary>
        /// Finds the node in strIndexFile that lists the entry with key HREF and returns its
        /// properties, or null if the file cannot be loaded or no node matches. A node matches when
        /// its xlink:href equals the key's href part. For entries that are not new, it also matches
        /// when its modified reference (the modified-file attribute or the regional modified
        /// property) equals that part. If several nodes match, the last one wins.
        /// </summary>
        private PropertiesLCM GetLCMPropertiesForDocument(IWorkflowAction action, string strIndexFile, string HREF)
        {
            XmlDocument xmldocIndex = _engine.GetXmlDocument(strIndexFile);
            XmlNamespaceManager nsmgr = _engine.GetXmlNameSpaceManager(strIndexFile);

            if (xmldocIndex == null || nsmgr == null)
            {
                _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rpt_cannot_load_index_file"), true, false, false, strIndexFile);
                return null;
            }

            XmlNodeList nodes;
            if (strIndexFile.Contains("jp-regional-index.xml"))
            {
                //process files of the descending nodes
                nodes = xmldocIndex.SelectNodes("//jp:content-block[substring(@param|@jp:param,1,1)='m']/jp:doc-content", nsmgr);
            }
            else
            {
                //process files of the descending nodes
                nodes = xmldocIndex.SelectNodes("//xxx:leaf", nsmgr);
            }

            XmlNode nodeFound = null;
            foreach (XmlNode node in nodes)
            {
                // This key check does not depend on the node; for a key that is not in the
                // dictionary, no node can match and null is returned.
                if (WorkflowExtensionEctdJp.DictLifeCycleDocumentList.ContainsKey(HREF))
                {
                    if (XmlHelper.GetXmlValue(node, "@xlink:href", nsmgr, "").Equals(HREF.Substring(HREF.IndexOf(";;") + 2)))
                        nodeFound = node;
                    if (WorkflowExtensionEctdJp.DictLifeCycleDocumentList[HREF].Operation.Equals("new", StringComparison.OrdinalIgnoreCase))
                    {
                        if (XmlHelper.GetXmlValue(node, "@xlink:href", nsmgr, "").Equals(HREF.Substring(HREF.IndexOf(";;") + 2)))
                        {
                            nodeFound = node;
                        }
                    }
                    else if (strIndexFile.Contains("jp-regional-index.xml"))
                    {
                        if (XmlHelper.GetXmlValue(node, "jp:property[@name='modified' and @info-type='jp-regional-m1-toc']", nsmgr, "").Equals(HREF.Substring(HREF.IndexOf(";;") + 2)))
                        {
                            nodeFound = node;
                        }
                    }
                    else
                    {
                        if (XmlHelper.GetXmlValue(node, "@modified-file", nsmgr, "").Equals(HREF.Substring(HREF.IndexOf(";;") + 2)))
                            nodeFound = node;
                    }
                }
            }
            if (nodeFound == null)
                return null;

            // Passing false reads the unprefixed title element for leaf nodes, unlike
            // BuildDocumentList, which passes true.
            return CreateLifeCycleProperties(nodeFound, nsmgr, strIndexFile, false);
        }


        /// <summary>
        /// Reports a leaf ID that appears in the dictionary with more than one href. The first key
        /// seen for an ID is remembered; for keys "L1;;a.pdf" then "L1;;b.pdf", the second is
        /// reported together with the title and href of the first. A key repeating both ID and href
        /// cannot occur, because dictionary keys are unique.
        /// </summary>
        private void CheckUniquenessOfLeafIds(IWorkflowAction action, string strCurrentIndexFile, bool suppressPastFindings = false)
        {
            var strIdXlink = new Dictionary<string, string>();
            var strID = "";
            var strXLINK = "";

            foreach (string key in WorkflowExtensionEctdJp.DictLifeCycleDocumentList.Keys)
            {
                strID = key.Substring(0, key.IndexOf(";;"));
                strXLINK = key.Substring(key.IndexOf(";;") + 2);
                if (!strIdXlink.ContainsKey(strID))
                {
                    strIdXlink.Add(strID, strXLINK);
                }
                else
                {
                    if (!strXLINK.Equals(strIdXlink[strID]))
                    {
                        WorkflowExtensionEctdJp.AddFindingCumulativeJp(_engine, action, suppressPastFindings, strCurrentIndexFile, true, WorkflowExtensionEctdJp.DictLifeCycleDocumentList[key].Title + " / " + strID + ":\n" + _engine.Localization.AddWrapper("i18n_txt_jp_rpt_lcm_leaf_id_not_unique") + WorkflowExtensionEctdJp.DictLifeCycleDocumentList[strID + ";;" + strIdXlink[strID]].Title + " ===> " + WorkflowExtensionEctdJp.DictLifeCycleDocumentList[strID + ";;" + strIdXlink[strID]].Href);
                    }
                }
            }
        }


        /// <summary>
        /// Reads a node's lifecycle properties. Regional doc-content nodes take the jp:title
        /// element and the jp:property children tagged with info-type jp-regional-m1-toc, while
        /// leaf nodes take attributes and a title child. useNamespaceTitle only affects leaf nodes,
        /// where it switches the title element between "title" and "xxx:title". The ID and
        /// xlink:href are read the same way in both cases.
        /// </summary>
        private PropertiesLCM CreateLifeCycleProperties(XmlNode node, XmlNamespaceManager nsmgr, string indexFile, bool useNamespaceTitle = false)
        {
            string title = "title";
            if (useNamespaceTitle)
                title = "xxx:" + title;
            PropertiesLCM lifecycleDoc;
            string strHREF;
            if (indexFile.Contains("jp-regional-index.xml"))
            {
                string strID = XmlHelper.GetXmlValue(node, "@ID", nsmgr);
                strHREF = XmlHelper.GetXmlValue(node, "@xlink:href", nsmgr);
                lifecycleDoc = new PropertiesLCM(
                    id: strID,
                    title: XmlHelper.GetXmlValue(node, "jp:title", nsmgr),
                    href: strHREF,
                    operation: XmlHelper.GetXmlValue(node, "jp:property[@name='operation' and @info-type='jp-regional-m1-toc']", nsmgr),
                    checksum: XmlHelper.GetXmlValue(node, "jp:property[@name='checksum' and @info-type='jp-regional-m1-toc']", nsmgr),
                    checksumType: XmlHelper.GetXmlValue(node, "jp:property[@name='checksum-type' and @info-type='jp-regional-m1-toc']", nsmgr),
                    modified: XmlHelper.GetXmlValue(node, "jp:property[@name='modified' and @info-type='jp-regional-m1-toc']", nsmgr),
                    sequenceNumber: XmlHelper.GetXmlValue(node, "jp:property[@name='sequencenumber' and @info-type='jp-regional-m1-toc']", nsmgr)
                );
            }
            else
            {
                string strID = XmlHelper.GetXmlValue(node, "@ID", nsmgr);
                strHREF = XmlHelper.GetXmlValue(node, "@xlink:href", nsmgr);
                lifecycleDoc = new PropertiesLCM(
                    id: strID,
                    title: XmlHelper.GetXmlValue(node, title, nsmgr),
                    href: strHREF,
                    operation: XmlHelper.GetXmlValue(node, "@operation", nsmgr),
                    checksum: XmlHelper.GetXmlValue(node, "@checksum", nsmgr),
                    checksumType: XmlHelper.GetXmlValue(node, "@checksum-type", nsmgr),
                    modified: XmlHelper.GetXmlValue(node, "@modified-file", nsmgr),
                    sequenceNumber: XmlHelper.GetXmlValue(node, "@sequencenumber", nsmgr)
                );
            }

            return lifecycleDoc;
        }
        
    }
}
