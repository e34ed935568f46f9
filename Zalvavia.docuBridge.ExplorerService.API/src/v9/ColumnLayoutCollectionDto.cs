/*
 * Groups the column layouts for one pane, with the id of the layout to start with and a flag for
 * whether personal layouts are allowed.
 */
using System;
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
namespace Zalvavia.docuBridge.ExplorerService.API.v9
{
    public partial class ColumnLayoutCollectionDto 
    {
        public ColumnsLayoutPaneDto Pane{ get; set;}

        /// <summary>
        /// Refers to a layout by its Id string; nothing here checks that it matches an entry in
        /// Layouts.
        /// </summary>
        public System.String StartupLayoutId{ get; set;}

        public System.Boolean AllowPersonalLayout{ get; set;}

        public ColumnLayoutDto[] Layouts{ get; set;}
    }
}
