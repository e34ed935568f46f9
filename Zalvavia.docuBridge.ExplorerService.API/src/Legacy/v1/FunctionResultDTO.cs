/*
 * Result for one item id: whether a function can execute, with document, version and object
 * counts.
 */
namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    public class FunctionResultDTO
    {
        public string ItemId { get; set; }

        public bool CanExecute { get; set; }

        public int DocumentCount { get; set; }
        public int VersionCount { get; set; }
        public int ObjectCount { get; set; }
    }
}
