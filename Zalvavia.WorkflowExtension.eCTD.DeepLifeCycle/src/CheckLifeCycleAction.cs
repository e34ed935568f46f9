using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Text.RegularExpressions;
using System.Xml;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.eCTD.DeepLifeCycle;

/// <summary>
/// Runs one chosen life cycle pattern check against a history table built once per index file and
/// reused across later runs.
/// </summary>
public class CheckLifeCycleAction : IWorkflowExtensionAction
{
    private readonly IWorkflowEngine _engine;
    private readonly IBackboneManager _backboneManager;
    private readonly ILogger<CheckLifeCycleAction> _logger;

    public IEnumerable<string> Parameters { get; } = new HashSet<string>()
    {
        "xml_file",
        "pattern",
        "suppress_past_findings",
        "ignore_dtd",
        "save_execution_status_to",
        "perform_deep_check"
    };

    public CheckLifeCycleAction(IWorkflowEngine engine, IBackboneManager backboneManager, ILogger<CheckLifeCycleAction> logger)
    {
        _engine = engine;
        _backboneManager = backboneManager;
        _logger = logger;
    }

    public string Id => ActionIds.CheckLifeCycle.ToString();

    public string Category => "eCTD";
    public string Subject => "Life Cycle";
    public string Name => "Deep Life Cycle Scans";

    // Optional license key which must be available to run this action - if not, it will be skipped
    public string LicenseKey => "eCTD";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        string xmlFile = parameters.GetParameterResolved("xml_file", false);
        string pattern = parameters.GetParameterResolved("pattern", false);
        // Flags fall back to "false" when the parameter is absent; only perform_deep_check is
        // resolved with the second argument set to true.
        var suppressPastFindings = _engine.BoolFromString(parameters.GetParameterResolved("suppress_past_findings", false, "false"));
        var ignoreDtd = _engine.BoolFromString(parameters.GetParameterResolved("ignore_dtd", false, "false"));
        var saveStatusVariable = parameters.GetParameterResolved("save_execution_status_to", false, "");
        var performDeepCheck = _engine.BoolFromString(parameters.GetParameterResolved("perform_deep_check", true, "false"));

        // The parameter may name a backbone key or a file; an empty result ends the run without
        // setting any status.
        xmlFile = _backboneManager.GetIndexFileFromBackboneKeyOrFile(action, xmlFile);

        if (string.IsNullOrEmpty(xmlFile))
            return;

        // Both loads validate against the DTD unless ignore_dtd is set, so the two objects come
        // from the same mode.
        var currentIndexDoc = _engine.GetXmlDocument(xmlFile, !ignoreDtd);
        var nsmgrDomDoc = _engine.GetXmlNameSpaceManager(xmlFile, !ignoreDtd);

        if (nsmgrDomDoc == null || currentIndexDoc == null)
        {
            _logger.LogError("{0}: {1}", _engine.Localization.Get("i18n_rpt_cannot_load_index_file"), xmlFile);
            return;
        }

        //check if the XML actually contains leafs with an operation which marks them as "not-new"
        // Only Leaf-Elements of Sequence Documents will be checked, even when activated for checking other elements
        var leafsWithOperation = currentIndexDoc.SelectNodes("//jw:leaf[@operation='replace' or @operation='delete' or @operation='append']", nsmgrDomDoc);
        // A null node list fails this test and falls through to the full check; only an explicit
        // count of zero skips.
        if (leafsWithOperation?.Count == 0)
        {
            //there are no relevant elements to check for
            if (!string.IsNullOrEmpty(saveStatusVariable))
                _engine.SetVariable(saveStatusVariable, "skipped");

            _logger.LogInformation("Deep Life Cycle checks skipped (only leaf elements with operation 'new' were found).");
            return;

        }

        // create the current xml on top of the previous ones as xml/table structure
        if (!WorkflowExtensionEctdDeepLifeCycle.LcmBackbones.ContainsKey(xmlFile))
            WorkflowExtensionEctdDeepLifeCycle.LcmBackbones.Add(xmlFile,
                 BuildHistoryTablesLcm(action, xmlFile, suppressPastFindings, ignoreDtd, performDeepCheck));  // this checks the backbone up to and including this currently evaluated sequence

        // Add either throws or succeeds, so this branch is reached only when building failed to
        // add the entry.
        if (!WorkflowExtensionEctdDeepLifeCycle.LcmBackbones.ContainsKey(xmlFile))
        {
            // something was wrong when building the history table of the backbone
            if (!string.IsNullOrEmpty(saveStatusVariable))
                _engine.SetVariable(saveStatusVariable, "infeasible");

            return;
        }

        // actually "performed" the checks
        if (!string.IsNullOrEmpty(saveStatusVariable))
            _engine.SetVariable(saveStatusVariable, "executed");

        // Parsing ignores case; an unknown name throws from Enum.Parse before the default branch
        // can run.
        var lifecyclePattern = (EnumLifeCyclePatterns)Enum.Parse(typeof(EnumLifeCyclePatterns), pattern, true);
        switch (lifecyclePattern)
        {
            case EnumLifeCyclePatterns.MultipleDelete:
                CheckLcForMultipleDelete(action, WorkflowExtensionEctdDeepLifeCycle.LcmBackbones[xmlFile], suppressPastFindings);
                break;
            case EnumLifeCyclePatterns.BranchingAppend:
                CheckLcForBranchingAppend(action, WorkflowExtensionEctdDeepLifeCycle.LcmBackbones[xmlFile], suppressPastFindings);
                break;
            case EnumLifeCyclePatterns.BranchingAppendStf:
                CheckLcForBranchingAppendStf(action, WorkflowExtensionEctdDeepLifeCycle.LcmBackbones[xmlFile], suppressPastFindings);
                break;
            case EnumLifeCyclePatterns.BranchingDelete:
                CheckLcForBranchingDelete(action, WorkflowExtensionEctdDeepLifeCycle.LcmBackbones[xmlFile], suppressPastFindings);
                break;
            case EnumLifeCyclePatterns.BranchingReplace:
                CheckLcForBranchingReplace(action, WorkflowExtensionEctdDeepLifeCycle.LcmBackbones[xmlFile], suppressPastFindings);
                break;
            case EnumLifeCyclePatterns.OperationOnDeleted:
                CheckLcForOperationOnDeleted(action, WorkflowExtensionEctdDeepLifeCycle.LcmBackbones[xmlFile], suppressPastFindings);
                break;
            case EnumLifeCyclePatterns.AppendOnAppend:
                CheckLcForAppendOnAppend(action, WorkflowExtensionEctdDeepLifeCycle.LcmBackbones[xmlFile], suppressPastFindings);
                break;
            default:
                throw new InvalidEnumArgumentException("Could not parse pattern: " + pattern);
        }
    }

    /// <summary>
    /// Creates a history table (i.e., a dictionary that reflects all sequences up to and including this given sequence: index=id)
    /// </summary>
    private Dictionary<string, HistoryTableLcm> BuildHistoryTablesLcm(IWorkflowAction action, string currentIndexFile, bool suppressPastFindings, bool ignoreDtd, bool performDeepCheck)
    {
        var current = _engine.GetVariable<string>("r_app_sequence");
        var start = _engine.GetVariable<string>("r_app_sequence_initial");
        // On a non-numeric current sequence a finding is reported but building continues with
        // iSeqTo at 0.
        if (!int.TryParse(current, out var iSeqTo))
        {
            _engine.Reporting.AddFinding(action, null, null, _engine.Localization.AddWrapper("i18n_rpt_cannot_load_previous_sequence"), false, false, false,
                current + ":" + _engine.Localization.AddWrapper("i18n_rpt_sequence_not_numeric"));
        }

        var historyTableLcms = new Dictionary<string, HistoryTableLcm>();

        var previousIndexFile = _backboneManager.GetSpecifiedIndexFile(start, currentIndexFile);
        // A non-numeric start falls back to 0; the loop then probes "0000", "0001" and so on until
        // an index exists, stopping after 10000.
        if (!int.TryParse(start, out var seqFrom)) seqFrom = 0;
        while (previousIndexFile.Length == 0)
        {
            if(_backboneManager.GetSpecifiedIndexFile(seqFrom.ToString("0000"), currentIndexFile).Length > 0)
                break;
            if (seqFrom >= 10000) break;
            seqFrom += 1;
        }

        // Sequences are fed in ascending order so a modified leaf is normally already known when
        // its modifier arrives.
        while (seqFrom <= iSeqTo)
        {
            _engine.SetProgressText(action, new Progress() { Message = seqFrom.ToString("0000"), Current = seqFrom, Total = iSeqTo });
            previousIndexFile = _backboneManager.GetSpecifiedIndexFile(seqFrom.ToString("0000"), currentIndexFile);
            // Gaps in the numbering are skipped instead of ending the scan.
            if (previousIndexFile.Length == 0)
            {
                seqFrom += 1;
                continue;
            }

            // A broken sequence is reported as a finding but does not stop the remaining sequences
            // from loading.
            try
            {
                UpdateHistoryTable(previousIndexFile, seqFrom, historyTableLcms, ignoreDtd, performDeepCheck);
            }
            catch (Exception ex)
            {
                _logger.LogError(ex, "Could not load sequence index file {0}", previousIndexFile);
                AddFindingDeepLc(action, suppressPastFindings, _engine.Localization.AddWrapper("i18n_rpt_cannot_process_index_file"), true, previousIndexFile);
            }

            seqFrom += 1;
        }

        return historyTableLcms;
    }

    /// <summary>
    /// Adds one sequence's leaves to the tables: new leaves open a table, others attach to the
    /// table holding their target.
    /// </summary>
    private void UpdateHistoryTable(string indexFile, int iSequence, Dictionary<string, HistoryTableLcm> historyTables, bool ignoreDtd, bool performDeepCheck)
    {
        var currentIndexDoc = _engine.GetXmlDocument(indexFile, !ignoreDtd);   //already contains ID attributes
        var nsmgr = _engine.GetXmlNameSpaceManager(indexFile, !ignoreDtd);

        if (nsmgr == null || currentIndexDoc == null)
        {
            _logger.LogError("{0}: {1}", _engine.Localization.Get("i18n_rpt_cannot_load_index_file"), indexFile);
            return;
        }

        // The prefix must be bound in nsmgr; an unbound prefix makes SelectNodes throw, which the
        // caller reports as a finding.
        var leafs = currentIndexDoc.SelectNodes("//xxx:leaf", nsmgr);
        foreach (XmlNode leaf in leafs!)
        {
            var operation = XmlHelper.GetXmlValue(leaf, "@operation", nsmgr, "");
            var modifiedFile = XmlHelper.GetXmlValue(leaf, "@modified-file", nsmgr, "");
            // For sequence 3 and leaf ID "abc" the key is "0003#abc", matching the form parsed
            // from modified-file.
            var id = iSequence.ToString("0000") + "#" + XmlHelper.GetXmlValue(leaf, "@ID", nsmgr, "");

            if (operation.Equals("new"))
            {
                // Duplicate IDs in one sequence keep the first leaf only.
                if (!historyTables.ContainsKey(id))
                {
                    historyTables.Add(id, new HistoryTableLcm(id, iSequence.ToString("0000"), XmlHelper.GetXmlValue(leaf, "@xlink:href", nsmgr, "")));
                    historyTables[id].IsStf = IsStf(leaf, nsmgr, iSequence);
                }
            }
            else
            {
                // check if we already have this id (e.g., we did not load the file)
                var sequence = GetSequenceFromModifiedLeaf(modifiedFile);
                // A modified-file with no "/nnnn/" part and no "#ID" yields "#", which is dropped
                // as unresolved.
                var modifiedId = sequence + "#" + GetIdFromModifiedLeaf(modifiedFile);
                if (modifiedId.Equals('#'.ToString()))
                    continue; //-> this is an empty id of format "nnnn#"

                // Looks up the table in which the target already participates, so chains of
                // appends land in the root table.
                var historyTableReplacedLeaf = GetTableForParticipatingId(modifiedId, historyTables);
                if (historyTableReplacedLeaf != null)
                {
                    AddValueToSequenceLcmOperations(historyTableReplacedLeaf, id, leaf, modifiedId, iSequence, operation, nsmgr);
                    continue;
                }

                // Without the deep check, operations whose target was never loaded are dropped.
                if (!performDeepCheck)
                    continue;

                //asume we have a deeper history without having loaded this file -> assuming that this was a new file which was later modified
                if (!historyTables.ContainsKey(modifiedId))
                {
                    // Throws when the modified-file had an ID but no "/nnnn/" part; the caller
                    // reports it as a failed index file.
                    var sequenceNr = Convert.ToInt32(sequence);
                    historyTables.Add(modifiedId, new HistoryTableLcm(modifiedId, sequenceNr.ToString("0000"), XmlHelper.GetXmlValue(leaf, "@xlink:href", nsmgr, "")));
                }

                historyTableReplacedLeaf = GetTableForParticipatingId(modifiedId, historyTables);
                if (historyTableReplacedLeaf != null)
                    AddValueToSequenceLcmOperations(historyTableReplacedLeaf, id, leaf, modifiedId, iSequence, operation, nsmgr);
            }
        }
    }

    /// <summary>
    /// LeafId is the new leaf's position in ParticipatingLeafs and ModLeafId its target's, giving
    /// an integer graph per table.
    /// </summary>
    private static void AddValueToSequenceLcmOperations(HistoryTableLcm historyTable, string leafId, XmlNode leaf, string modifiedId, int iSequence, string operation, XmlNamespaceManager nsmgr)
    {
        // A leaf already present keeps its first position, yet Count - 1 is still used as its
        // index below.
        if (!historyTable.ParticipatingLeafs.Contains(leafId))
            historyTable.ParticipatingLeafs.Add(leafId);

        try
        {
            var seqNr = iSequence.ToString("0000");
            if (!historyTable.SequenceLifeCycleOperations.ContainsKey(seqNr))
                historyTable.SequenceLifeCycleOperations.Add(seqNr, new List<LifeCycleOperation>());
            switch (operation)
            {
                case "append":
                    historyTable.SequenceLifeCycleOperations[seqNr].Add(
                        new LifeCycleOperation(EnumLifeCycleOperation.Append,
                            historyTable.ParticipatingLeafs.Count - 1,
                            historyTable.ParticipatingLeafs.IndexOf(modifiedId),
                            XmlHelper.GetXmlValue(leaf, "@xlink:href", nsmgr, "")));
                    break;
                case "replace":
                    historyTable.SequenceLifeCycleOperations[seqNr].Add(
                        new LifeCycleOperation(EnumLifeCycleOperation.Replace,
                            historyTable.ParticipatingLeafs.Count - 1,
                            historyTable.ParticipatingLeafs.IndexOf(modifiedId),
                            XmlHelper.GetXmlValue(leaf, "@xlink:href", nsmgr, "")));
                    break;
                case "delete":
                    historyTable.SequenceLifeCycleOperations[seqNr].Add(
                        new LifeCycleOperation(EnumLifeCycleOperation.Delete,
                            historyTable.ParticipatingLeafs.Count - 1,
                            historyTable.ParticipatingLeafs.IndexOf(modifiedId), ""));
                    break;
            }
        }
        catch
        {
            // ignored
        }
    }

    /// <summary>
    /// Takes the first four-digit folder between slashes, e.g. "../0002/index.xml#x" gives "0002".
    /// </summary>
    private static string GetSequenceFromModifiedLeaf(string modified)
    {
        var rx = new Regex("/[0-9][0-9][0-9][0-9]/");
        var match = rx.Match(modified);
        return !match.Success ? "" : match.Value.Substring(1, 4);
    }

    /// <summary>
    /// A '#' at position 0 or absent gives an empty ID.
    /// </summary>
    private static string GetIdFromModifiedLeaf(string modified)
    {
        var idCursorStart = modified.IndexOf('#');
        return idCursorStart <= 0 ? "" : modified.Substring(idCursorStart + 1);
    }

    /// <summary>
    /// A leaf counts as a study file when its element name starts with "study" or its href is an
    /// XML file in this sequence whose root element name contains "study".
    /// </summary>
    private bool IsStf(XmlNode leaf, XmlNamespaceManager nsmgr, int iSequence)
    {
        var appPath = _engine.GetVariable<string>("r_app_path");
        if (leaf.Name.StartsWith("study", StringComparison.InvariantCultureIgnoreCase))
        {
            return true;
        }

        var href = XmlHelper.GetXmlValue(leaf, "@xlink:href", nsmgr, "");
        if (href.Length <= 0)
            return false;

        if (!href.EndsWith(".xml", StringComparison.InvariantCultureIgnoreCase))
            return false;

        if (!appPath.EndsWith(System.IO.Path.DirectorySeparatorChar))
            appPath += System.IO.Path.DirectorySeparatorChar;
        var fileName = _backboneManager.BuildFullPath(appPath + iSequence.ToString("0000"), href);
        if (!_backboneManager.FileExists(fileName))
            return false;

        var doc = _engine.GetXmlDocument(fileName, false);
        // Checks the loaded root element name, not the href.
        return doc != null && doc.DocumentElement!.Name.Contains("study");
    }

    private static HistoryTableLcm? GetTableForParticipatingId(string id, Dictionary<string, HistoryTableLcm> historyTables)
    {
        foreach (var table in historyTables)
        {
            if (table.Value.ParticipatingLeafs.Contains(id))
                return table.Value;
        }

        return null;
    }

    /// <summary>
    /// Reports every delete after the first on the same table, plus one extra report for the first
    /// delete, added only once.
    /// </summary>
    private void CheckLcForMultipleDelete(IWorkflowAction action, Dictionary<string, HistoryTableLcm> historyTables, bool suppressPastFindings)
    {
        // one leaf should be deleted only once
        // operations before DELETE and after are ignored (leaf may not exist in the past / is not deleted which may not be visible here)
        foreach (var historyTable in historyTables)
        {
            LifeCycleOperation? lastDelete = null;
            var deleteFindingAdded = false;
            foreach (var sequenceLifeCycleOperation in historyTable.Value.SequenceLifeCycleOperations)
            {
                foreach (var lifeCycleOperation in sequenceLifeCycleOperation.Value)
                {
                    if (!lifeCycleOperation.Operation.Equals(EnumLifeCycleOperation.Delete)) continue;
                    if (lastDelete != null)
                    {
                        if (!deleteFindingAdded)
                        {
                            AddFindingDeepLc(action, suppressPastFindings,
                                _engine.Localization.AddWrapper("i18n_txt_rpt_lcm_deepscan_multipledelete"),
                                false, historyTable.Key + _engine.Localization.AddWrapper("i18n_txt_rpt_lcm_deleted_at") + historyTable.Value.ParticipatingLeafs[lastDelete.LeafId]);
                            deleteFindingAdded = true;
                        }
                        AddFindingDeepLc(action, suppressPastFindings, _engine.Localization.AddWrapper("i18n_txt_rpt_lcm_deepscan_multipledelete"), false, historyTable.Key + _engine.Localization.AddWrapper("i18n_txt_rpt_lcm_deleted_at") + historyTable.Value.ParticipatingLeafs[lifeCycleOperation.LeafId]);
                        continue;
                    }

                    lastDelete = lifeCycleOperation;
                }
            }
        }
    }

    /// <summary>
    /// For each delete, reports operations in later sequences aimed at the same target; the same
    /// sequence is excluded because order within it is unknown.
    /// </summary>
    private void CheckLcForOperationOnDeleted(IWorkflowAction action, Dictionary<string, HistoryTableLcm> historyTables, bool suppressPastFindings)
    {
        // operation should not come after delete
        // however, we can not say the order of modification events has happened within one sequence (without analyzing the XML diff)
        foreach (var historyTable in historyTables)
        {
            foreach (var sequenceLifeCycleOperation in historyTable.Value.SequenceLifeCycleOperations)
            {
                foreach (var lifeCycleOperation in sequenceLifeCycleOperation.Value)
                {
                    if (!lifeCycleOperation.Operation.Equals(EnumLifeCycleOperation.Delete)) continue;
                    foreach (var consecutiveOperation in
                        historyTable.Value.FindOperationAfterThisOperation(sequenceLifeCycleOperation.Key, lifeCycleOperation.ModLeafId))
                    {
                        AddFindingDeepLc(action, suppressPastFindings, _engine.Localization.AddWrapper("i18n_txt_rpt_lcm_deepscan_operationondeleted"), false,  historyTable.Value.ParticipatingLeafs[consecutiveOperation.LeafId] + _engine.Localization.AddWrapper("i18n_txt_rpt_lcm_target_already_deleted_at") + historyTable.Value.ParticipatingLeafs[lifeCycleOperation.LeafId]);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reports appends in a later sequence that target a leaf which itself was an append.
    /// </summary>
    private void CheckLcForAppendOnAppend(IWorkflowAction action, Dictionary<string, HistoryTableLcm> historyTables, bool suppressPastFindings)
    {
        // check for usage of append or replace on an appended file within a sequence
        // though this might be usable in some cases, it is very dangerous as the order of these modifications cannot be followed
        // and the leaves will have different keys (currently)
        // also not sure how things look like when other element types are used (like content unit has another ID attribute)
        foreach (var data in historyTables)
        {
            if (data.Value.IsStf)
                continue; //stfs can use >1 appends to a single file as this is the way to "stitch" the findings of a multi-file study together.
            foreach (var sequenceLifeCycleOperation in data.Value.SequenceLifeCycleOperations)
            {
                foreach (var lifeCycleOperation in sequenceLifeCycleOperation.Value)
                {
                    if (!lifeCycleOperation.Operation.Equals(EnumLifeCycleOperation.Append)) continue;
                    foreach (var consecutiveOperation in data.Value.FindOperationAfterThisOperation(sequenceLifeCycleOperation.Key, lifeCycleOperation.LeafId, EnumLifeCycleOperation.Append))
                    {
                        AddFindingDeepLc(action, suppressPastFindings, _engine.Localization.AddWrapper("i18n_txt_rpt_lcm_deepscan_appendonappend"), false, data.Value.ParticipatingLeafs[consecutiveOperation.LeafId]!);
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reports appends in later sequences on a target already replaced earlier.
    /// </summary>
    private void CheckLcForBranchingAppend(IWorkflowAction action, Dictionary<string, HistoryTableLcm> historyTables, bool suppressPastFindings)
    {
        // check for usage of append or replace on a file which has already been replaced within a sequence
        // though this might be usable in some cases, it is very dangerous as the order of these modifications cannot be followed
        // and the leaves will have different keys (currently)
        foreach (var data in historyTables)
        {
            foreach (var sequenceLifeCycleOperation in data.Value.SequenceLifeCycleOperations)
            {
                foreach (var lifeCycleOperation in sequenceLifeCycleOperation.Value)
                {
                    if (!lifeCycleOperation.Operation.Equals(EnumLifeCycleOperation.Replace)) continue;
                    foreach (var consecutiveOperation in data.Value.FindOperationAfterThisOperation(sequenceLifeCycleOperation.Key, lifeCycleOperation.ModLeafId, EnumLifeCycleOperation.Append))
                    {
                        AddFindingDeepLc(action, suppressPastFindings, _engine.Localization.AddWrapper("i18n_txt_rpt_lcm_deepscan_branchingappend"), false, data.Value.ParticipatingLeafs[consecutiveOperation.LeafId] + " (" + consecutiveOperation.Href + ") " + _engine.Localization.AddWrapper("i18n_txt_rpt_lcm_leaf_causes_branch_at") + data.Value.ParticipatingLeafs[lifeCycleOperation.ModLeafId] + _engine.Localization.AddWrapper("i18n_txt_rpt_lcm_leaf_already_replaced_in_sequence", sequenceLifeCycleOperation.Key));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Study-file variant: reports later appends on a target already appended earlier.
    /// </summary>
    private void CheckLcForBranchingAppendStf(IWorkflowAction action, Dictionary<string, HistoryTableLcm> historyTables, bool suppressPastFindings)
    {
        // STFs may contain referenced equal files a file in different modules
        // As these files might consist different leafs and thus IDs we cannot compare these file dependent information but thebased on their reference.

        // check for usage of append or replace on a stf file which has already been appended within a sequence
        // though this might be usable in some cases, it is very dangerous as the order of these modifications cannot be followed
        // and the leaves will have different keys (currently)
        foreach (var data in historyTables)
        {
            if (!data.Value.IsStf)
                continue; //only handle stfs which with appends
            foreach (var sequenceLifeCycleOperation in data.Value.SequenceLifeCycleOperations)
            {
                foreach (var lifeCycleOperation in sequenceLifeCycleOperation.Value)
                {
                    if (!lifeCycleOperation.Operation.Equals(EnumLifeCycleOperation.Append)) continue;
                    foreach (var consecutiveOperation in data.Value.FindOperationAfterThisOperation(sequenceLifeCycleOperation.Key, lifeCycleOperation.ModLeafId, EnumLifeCycleOperation.Append))
                    {
                        AddFindingDeepLc(action, suppressPastFindings, _engine.Localization.AddWrapper("i18n_txt_rpt_lcm_deepscan_branchingappend_stf"), false, data.Value.ParticipatingLeafs[consecutiveOperation.LeafId] + " (" + consecutiveOperation.Href + ") " + _engine.Localization.AddWrapper("i18n_txt_rpt_lcm_leaf_causes_branch_at") + data.Value.ParticipatingLeafs[lifeCycleOperation.ModLeafId] + _engine.Localization.AddWrapper("i18n_txt_rpt_lcm_leaf_already_appended_in_sequence", sequenceLifeCycleOperation.Key));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reports later replaces on a target already replaced earlier.
    /// </summary>
    private void CheckLcForBranchingReplace(IWorkflowAction action, Dictionary<string, HistoryTableLcm> historyTables, bool suppressPastFindings)
    {
        // check for usage of append or replace on a file which has already been replaced within a sequence
        // though this might be usable in some cases, it is very dangerous as the order of these modifications cannot be followed
        // and the leaves will have different keys (currently)
        foreach (var data in historyTables)
        {
            foreach (var sequenceLifeCycleOperation in data.Value.SequenceLifeCycleOperations)
            {
                foreach (var lifeCycleOperation in sequenceLifeCycleOperation.Value)
                {
                    if (!lifeCycleOperation.Operation.Equals(EnumLifeCycleOperation.Replace)) continue;
                    foreach (var consecutiveOperation in data.Value.FindOperationAfterThisOperation(sequenceLifeCycleOperation.Key, lifeCycleOperation.ModLeafId, EnumLifeCycleOperation.Replace))
                    {
                        AddFindingDeepLc(action, suppressPastFindings, _engine.Localization.AddWrapper("i18n_txt_rpt_lcm_deepscan_branchingreplace"), false, data.Value.ParticipatingLeafs[consecutiveOperation.LeafId] + " (" + consecutiveOperation.Href + ") " + _engine.Localization.AddWrapper("i18n_txt_rpt_lcm_leaf_causes_branch_at") + data.Value.ParticipatingLeafs[lifeCycleOperation.ModLeafId] + _engine.Localization.AddWrapper("i18n_txt_rpt_lcm_leaf_already_replaced_in_sequence", sequenceLifeCycleOperation.Key));
                    }
                }
            }
        }
    }

    /// <summary>
    /// Reports later deletes on a target already replaced earlier.
    /// </summary>
    private void CheckLcForBranchingDelete(IWorkflowAction action, Dictionary<string, HistoryTableLcm> historyTables, bool suppressPastFindings)
    {
        // check for usage of delete on a file which has already been replaced within a sequence
        // though this might be usable in some cases, it is very dangerous as the order of these modifications cannot be followed
        // and the leaves will have different keys (currently)
        foreach (var data in historyTables)
        {
            foreach (var sequenceLifeCycleOperation in data.Value.SequenceLifeCycleOperations)
            {
                foreach (var lifeCycleOperation in sequenceLifeCycleOperation.Value)
                {
                    if (!lifeCycleOperation.Operation.Equals(EnumLifeCycleOperation.Replace)) continue;
                    foreach (var consecutiveOperation in data.Value.FindOperationAfterThisOperation(sequenceLifeCycleOperation.Key, lifeCycleOperation.ModLeafId, EnumLifeCycleOperation.Delete))
                    {
                        AddFindingDeepLc(action, suppressPastFindings, _engine.Localization.AddWrapper("i18n_txt_rpt_lcm_deepscan_branchingdelete"), false, data.Value.ParticipatingLeafs[consecutiveOperation.LeafId] + _engine.Localization.AddWrapper("i18n_txt_rpt_lcm_leaf_causes_branch_at") + data.Value.ParticipatingLeafs[lifeCycleOperation.ModLeafId] + _engine.Localization.AddWrapper("i18n_txt_rpt_lcm_leaf_already_deleted_in_sequence", sequenceLifeCycleOperation.Key));
                    }
                }
            }
        }
    }

    /// <summary>
    /// With suppression, a finding is kept only when some item contains the current sequence plus
    /// "#", e.g. "0005#"; an unpadded current value matches nothing.
    /// </summary>
    private void AddFindingDeepLc(IWorkflowAction action, bool suppressPastFindings, string subjectDetailsText, bool overrideActivitySubject, params string[] findingItems)
    {
        if (!suppressPastFindings)
        {
            _engine.Reporting.AddFinding(action, null, null, subjectDetailsText, overrideActivitySubject, false, false, findingItems);
        }
        else
        {
            var findingItemIsInCurrentScan = false;
            var currentSequence = _engine.GetVariable<string>("r_app_sequence") + "#";
            foreach (var findingItem in findingItems)
            {
                if (!findingItem.Contains(currentSequence)) continue;
                findingItemIsInCurrentScan = true;
                break;
            }
            if (findingItemIsInCurrentScan)
            {
                _engine.Reporting.AddFinding(action, null, null, subjectDetailsText, overrideActivitySubject, false, false, findingItems);
            }
        }
    }
}
