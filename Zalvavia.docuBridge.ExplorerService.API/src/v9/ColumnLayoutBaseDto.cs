/*
 * Shared base for column layouts: a title, a sort expression and the ordered list of columns with
 * optional widths; ColumnLayoutDto extends it.
 */
using System;
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
namespace Zalvavia.docuBridge.ExplorerService.API.v9
{
    public partial class ColumnLayoutBaseDto 
    {
        public System.String Title{ get; set;}

        public System.String SortBy{ get; set;}

        public ColumnLayoutColumnDto[] Columns{ get; set;}
    }
}
