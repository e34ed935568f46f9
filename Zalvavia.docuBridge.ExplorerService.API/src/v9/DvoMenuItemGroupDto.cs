/*
 * An inner node of the menu tree that holds child items.
 */
using System;
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
namespace Zalvavia.docuBridge.ExplorerService.API.v9
{
    public partial class DvoMenuItemGroupDto : DvoMenuItemBaseDto
    {
        public System.Boolean IsSubMenu{ get; set;}

        /// <summary>
        /// Typed as the abstract base, so each child can be another group or a single item, and
        /// groups can nest to any depth.
        /// </summary>
        public DvoMenuItemBaseDto[] Items{ get; set;}
    }
}
