/*
 * Lists the configurable columns for one pane, arranged in titled groups, which gives a two-level
 * tree of group and then column.
 */
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
namespace Zalvavia.docuBridge.ExplorerService.API.v9
{
    public partial class ColumnLayoutConfigurationDto 
    {
        public ColumnsLayoutPaneDto Pane{ get; set;}

        public ColumnLayoutConfigurationColumnGroupDto[] ColumnGroups{ get; set;}
    }
}
