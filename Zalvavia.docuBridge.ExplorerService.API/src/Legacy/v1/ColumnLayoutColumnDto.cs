/*
 * One layout column: its key and a nullable width.
 */
namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    public class ColumnLayoutColumnDto
    {
        public string Key { get; set; }
        public int? Width { get; set; }
    }
}
