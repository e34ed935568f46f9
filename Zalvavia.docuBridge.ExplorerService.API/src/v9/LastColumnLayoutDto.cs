/*
 * Names a column layout by id, with a flag for whether it is pinned.
 */
using System;
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
namespace Zalvavia.docuBridge.ExplorerService.API.v9
{
    public partial class LastColumnLayoutDto 
    {
        public System.String Id{ get; set;}

        public System.Boolean IsPinned{ get; set;}
    }
}
