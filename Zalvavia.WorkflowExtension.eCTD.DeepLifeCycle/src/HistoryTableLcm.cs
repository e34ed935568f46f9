using System.Collections.Generic;

namespace Zalvavia.Workflow.Extension.eCTD.DeepLifeCycle;

/// <summary>
/// One root leaf with every leaf that modified it directly or through a chain; index 0 is always
/// the root id.
/// </summary>
public class HistoryTableLcm
{
    /// <summary>
    /// Index positions are the integers stored in LifeCycleOperation, so entries must never be
    /// removed or reordered.
    /// </summary>
    public List<string?> ParticipatingLeafs;
    internal Dictionary<string, List<LifeCycleOperation>> SequenceLifeCycleOperations;
    public string OriginalSequence;
    public string Href;
    public bool IsStf = false;

    public HistoryTableLcm(string id, string originalSequence, string href)
    {
        OriginalSequence = originalSequence;
        Href = href;
        ParticipatingLeafs = new List<string?> { id };
        SequenceLifeCycleOperations = new Dictionary<string, List<LifeCycleOperation>>();
    }

    // returns empty list if there are no later-on operations with this parent
    internal List<LifeCycleOperation> FindOperationAfterThisOperation(string seq,
        int externalReferenceToLeaf, EnumLifeCycleOperation? filteredLifeCycleOperation = null)
    {
        // here we search over all sequences till the current one for further operations on this file
        // "deeper" appends are found here as these also are found by searching for the modified id in the global list
        var foundLifeCycleOperations = new List<LifeCycleOperation>();
        foreach (var sequenceLifeCycleOperation in SequenceLifeCycleOperations)
        {
            // Sequence keys are four-digit padded, so ordinal string order equals numeric order;
            // same or earlier sequences are skipped.
            if (string.Compare(sequenceLifeCycleOperation.Key, seq) <= 0) continue;
            foreach (var lifeCycleOperation in sequenceLifeCycleOperation.Value)
            {
                // Matches operations aimed at the given leaf position, optionally of one operation
                // kind only.
                if (lifeCycleOperation.ModLeafId != externalReferenceToLeaf) continue;
                if (filteredLifeCycleOperation != null && filteredLifeCycleOperation != lifeCycleOperation.Operation) continue;
                foundLifeCycleOperations.Add(lifeCycleOperation);
            }
        }

        return foundLifeCycleOperations;
    }
}
