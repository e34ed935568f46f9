/*
 * Describes one file system entry in a pool: pool type and name, item type, path, size, three
 * timestamps, attributes and permissions.
 */
using System;
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
namespace Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository
{
    public partial class FileItemDto 
    {
        public PoolAccessPoolTypeDto PoolType{ get; set;}

        public System.String PoolName{ get; set;}

        public FileItemTypeDto Type{ get; set;}

        public System.String Path{ get; set;}

        public System.Int64 FileSize{ get; set;}

        public System.DateTime CreationTime{ get; set;}

        public System.DateTime LastWriteTime{ get; set;}

        public System.DateTime LastAccessTime{ get; set;}

        public FileAttributesDto Attributes{ get; set;}

        /// <summary>
        /// Starts as PermissionsDto.All, so an item built without setting Permission reports full
        /// permissions; PoolCreateResultDto has no such default.
        /// </summary>
        public PermissionsDto Permission{ get; set;} = PermissionsDto.All;
    }
}
