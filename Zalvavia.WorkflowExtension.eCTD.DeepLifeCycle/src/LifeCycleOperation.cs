/*
 * Records one append, replace or delete step, with LeafId and ModLeafId as indexes into the owning
 * HistoryTableLcm's ParticipatingLeafs list.
 */
namespace Zalvavia.Workflow.Extension.eCTD.DeepLifeCycle;

internal class LifeCycleOperation
{
    public readonly EnumLifeCycleOperation Operation;
    public readonly int LeafId;
    /// <summary>
    /// Comes from IndexOf, so it is -1 when the modified id is absent.
    /// </summary>
    public readonly int ModLeafId;
    public readonly string Href;

    public LifeCycleOperation(EnumLifeCycleOperation lifeCycleOperation, int leaf, int modLeaf, string href)
    {
        Operation = lifeCycleOperation;
        LeafId = leaf;
        ModLeafId = modLeaf;
        Href = href;
    }
}
