/*
 * Records, for one initial document, the life-cycle operations per sequence and the leaves taking
 * part, and finds later operations on a given leaf.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Zalvavia.Workflow.Extension.eCTD.DeepLifeCycle
{
    public class HistoryTableLcm
    {
        internal SortedDictionary<string, List<LifeCycleOperation>> SequenceLifeCycleOperations { get; set; }

        internal bool IsStf { get; set; }

        internal ArrayList ParticipatingLeafs { get; set; }

        internal string InitialDocument { get; set; }


        /// <summary>
        /// Seeds the history with a New operation on initialDoc under the starting sequence and
        /// records leafId as the first participating leaf.
        /// </summary>
        public HistoryTableLcm(string leafId, string sequence, string initialDoc)
        {
            this.ParticipatingLeafs = new ArrayList();
            this.SequenceLifeCycleOperations = new SortedDictionary<string, List<LifeCycleOperation>>();
            this.ParticipatingLeafs.Add(leafId);
            this.SequenceLifeCycleOperations.Add(sequence, new List<LifeCycleOperation>());
            this.SequenceLifeCycleOperations[sequence].Add(new LifeCycleOperation(EnumLifeCycleOperation.New, 0, 0, initialDoc));
            this.InitialDocument = initialDoc;
        }


        /// <summary>
        /// Lazily scans every sequence and yields operations whose ModLeafId equals leafId under a
        /// key that sorts ordinally after sequence; with operation given, only that kind. For
        /// example, sequence "0001" matches entries under "0002" but none under "0001" itself.
        /// </summary>
        internal IEnumerable<LifeCycleOperation> FindOperationAfterThisOperation(string sequence, int leafId,
            EnumLifeCycleOperation? operation = null)
        {
            foreach (var t in this.SequenceLifeCycleOperations)
                foreach (var p in t.Value)
                    if (p.ModLeafId == leafId &&
                        String.Compare(t.Key, sequence, StringComparison.Ordinal) > 0)
                        if (operation == null)
                            yield return p;
                        else if (p.Operation.Equals(operation))
                            yield return p;
        }
    }
}
