/*
 * Lists one pool type: an integer key, the PoolAccessPoolTypeDto value and a description text.
 */
using System;
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
namespace Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository
{
    public partial class PoolTypeDto 
    {
        public System.Int32 Key{ get; set;}

        public PoolAccessPoolTypeDto Type{ get; set;}

        public System.String Description{ get; set;}
    }
}
