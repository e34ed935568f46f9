/*
 * Describes one result column: its key, title and value type, whether values are key-value pairs
 * or multi-valued, and a SortByValue flag.
 */
using System;
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
namespace Zalvavia.docuBridge.ExplorerService.API.v9
{
    public partial class ColumnDefinitionDto 
    {
        public System.String Key{ get; set;}

        public System.String Title{ get; set;}

        public AttributeValueTypeDto ValueType{ get; set;}

        public System.Boolean IsKeyValuePair{ get; set;}

        public System.Boolean IsMultiValue{ get; set;}

        public System.Boolean SortByValue{ get; set;}
    }
}
