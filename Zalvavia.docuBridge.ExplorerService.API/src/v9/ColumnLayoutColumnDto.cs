/*
 * Places one column, by key, in a layout.
 */
using System;
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
namespace Zalvavia.docuBridge.ExplorerService.API.v9
{
    public partial class ColumnLayoutColumnDto 
    {
        public System.String Key{ get; set;}

        /// <summary>
        /// Nullable, so a column can have no width at all, which is distinct from a width of zero.
        /// </summary>
        public System.Nullable<System.Int32> Width{ get; set;}
    }
}
