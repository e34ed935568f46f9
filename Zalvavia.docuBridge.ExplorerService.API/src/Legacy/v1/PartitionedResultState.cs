/*
 * Completion states of a partitioned result, with explicit numeric values.
 */
namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    public enum PartitionedResultState
    {
        Completed = 0,
        More = 1,
        Failed = 2,
        Limited = 3
    }
}
