/*
 * Groups the layouts for one pane with a startup layout id, a personal-layout switch and a pinned
 * flag.
 */
namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    public class ColumnLayoutCollectionDto
    {
        public ColumnsLayoutPane Pane { get; set; }
        public string StartupLayoutId { get; set; }
        public bool AllowPersonalLayout { get; set; }
        public ColumnLayoutDto[] Layouts { get; set; }
        public bool IsPinned { get; set; }
    }
}
