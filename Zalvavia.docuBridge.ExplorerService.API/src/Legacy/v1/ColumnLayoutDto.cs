/*
 * A full column layout for a pane: the base title, sort and columns, plus an id, a personal marker
 * and flags for sorting, reordering, editing, deleting and resetting.
 */
namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    public class ColumnLayoutDto : ColumnLayoutBaseDto
    {
        public ColumnsLayoutPane Pane { get; set; }
        public string Id { get; set; }
        public bool AllowSort { get; set; }
        public bool AllowReorder { get; set; }
        public bool AllowEdit { get; set; }
        public bool AllowDelete { get; set; }
        public bool IsPersonal { get; set; }
        public bool CanReset { get; set; }
    }
}
