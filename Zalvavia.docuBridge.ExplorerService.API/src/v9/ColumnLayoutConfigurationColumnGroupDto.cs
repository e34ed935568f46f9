/*
 * A titled group of configurable columns, used as one entry of
 * ColumnLayoutConfigurationDto.ColumnGroups.
 */
using System;
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
namespace Zalvavia.docuBridge.ExplorerService.API.v9
{
    public partial class ColumnLayoutConfigurationColumnGroupDto 
    {
        public System.String Title{ get; set;}

        public ColumnLayoutConfigurationColumnDto[] Items{ get; set;}
    }
}
