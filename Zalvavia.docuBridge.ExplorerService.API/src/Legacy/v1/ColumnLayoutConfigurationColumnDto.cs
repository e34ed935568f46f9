/*
 * A selectable column: its key, its description text and the group name it belongs under.
 */
namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    public class ColumnLayoutConfigurationColumnDto
    {
        public string Key { get; set; }
        public string Description { get; set; }
        public string Group { get; set; }
    }
}
