/*
 * Addresses one item by pool type, pool name and path within the pool; PoolPropertyInfoDto uses it
 * as the common address of a selection.
 */
using System;
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
namespace Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository
{
    public partial class PoolItemAddressDto 
    {
        public PoolAccessPoolTypeDto PoolType{ get; set;}

        public System.String PoolName{ get; set;}

        public System.String Path{ get; set;}
    }
}
