/*
 * Search result items of any DVOBaseDTO subtype, with a result id and a partitioned state.
 */
namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    public class SearchResultDTO
    {
        public System.Collections.Generic.IEnumerable<DVOBaseDTO> Items { get; set; }

        public string ResultId { get; set; }
        public PartitionedResultState State { get; set; }
    }
}
