/*
 * A concrete column layout: it inherits title, sort expression and columns from
 * ColumnLayoutBaseDto and adds its pane, id, and flags for sorting, reordering, editing, deleting,
 * personal ownership and reset.
 */
using System;
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
namespace Zalvavia.docuBridge.ExplorerService.API.v9
{
    public partial class ColumnLayoutDto : ColumnLayoutBaseDto
    {
        /// <summary>
        /// Declared only here; the base class has no Pane, so a ColumnLayoutBaseDto reference
        /// cannot reach it.
        /// </summary>
        public ColumnsLayoutPaneDto Pane{ get; set;}

        public System.String Id{ get; set;}

        public System.Boolean AllowSort{ get; set;}

        public System.Boolean AllowReorder{ get; set;}

        public System.Boolean AllowEdit{ get; set;}

        public System.Boolean AllowDelete{ get; set;}

        public System.Boolean IsPersonal{ get; set;}

        public System.Boolean CanReset{ get; set;}
    }
}
