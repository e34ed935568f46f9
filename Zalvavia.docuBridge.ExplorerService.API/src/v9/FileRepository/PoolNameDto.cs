/*
 * Pairs a pool name with its permissions.
 */
using System;
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
namespace Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository
{
    public partial class PoolNameDto 
    {
        public System.String Name{ get; set;}

        /// <summary>
        /// Uses the same PermissionsDto type as FileItemDto and PoolCreateResultDto.
        /// </summary>
        public PermissionsDto Permission{ get; set;}
    }
}
