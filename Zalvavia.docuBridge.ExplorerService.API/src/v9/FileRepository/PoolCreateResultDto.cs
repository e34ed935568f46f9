/*
 * Reports what a create operation in a pool produced: pool type and name, the kind of item
 * created, its path, its size and its permissions.
 */
using System;
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
namespace Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository
{
    public partial class PoolCreateResultDto 
    {
        public PoolAccessPoolTypeDto PoolType{ get; set;}

        public System.String PoolName{ get; set;}

        public FileItemTypeDto ItemTypeCreated{ get; set;}

        public System.String Path{ get; set;}

        public System.Int64 FileSize{ get; set;}

        /// <summary>
        /// Has no initializer, so it holds the enum's default value unless set, unlike
        /// FileItemDto.Permission.
        /// </summary>
        public PermissionsDto Permission{ get; set;}
    }
}
