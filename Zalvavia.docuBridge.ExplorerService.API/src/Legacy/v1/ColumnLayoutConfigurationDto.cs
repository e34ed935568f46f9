/*
 * Lists the column groups that can be configured for one pane.
 */
namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    public class ColumnLayoutConfigurationDto
    {
        public ColumnsLayoutPane Pane { get; set; }
        public ColumnLayoutConfigurationColumnGroupDto[] ColumnGroups { get; set; }
    }
}
