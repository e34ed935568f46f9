/*
 * A titled group of selectable columns, as listed in ColumnLayoutConfigurationDto.
 */
namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    public class ColumnLayoutConfigurationColumnGroupDto
    {
        public string Title { get; set; }
        public ColumnLayoutConfigurationColumnDto[] Columns { get; set; }
    }
}
