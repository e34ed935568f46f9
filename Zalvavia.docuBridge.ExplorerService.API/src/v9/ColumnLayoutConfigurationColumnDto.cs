/*
 * Describes a column that can be offered when a layout is configured: its key, description, group
 * name and value type.
 */
using System;
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
namespace Zalvavia.docuBridge.ExplorerService.API.v9
{
    public partial class ColumnLayoutConfigurationColumnDto 
    {
        public System.String Key{ get; set;}

        public System.String Description{ get; set;}

        public System.String Group{ get; set;}

        public AttributeValueTypeDto ValueType{ get; set;}
    }
}
