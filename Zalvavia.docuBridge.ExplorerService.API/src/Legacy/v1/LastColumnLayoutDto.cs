/*
 * Identifies a layout by id together with a pinned flag.
 */
namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    public class LastColumnLayoutDto
    {
        public string Id { get; set; }
        public bool IsPinned { get; set; }
    }
}
