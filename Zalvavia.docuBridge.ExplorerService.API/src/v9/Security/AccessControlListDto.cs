/*
 * Storage form of an access control list: the public permission by id only, and group and user
 * assignments as pairs of subject id and permission id.
 */
using System;
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
namespace Zalvavia.docuBridge.ExplorerService.API.v9.Security
{
    public partial class AccessControlListDto : AccessControlListBaseDto
    {
        public System.String PublicPermissionId{ get; set;}

        public NamedPermissionAssignmentDto[] GroupPermissions{ get; set;}

        public NamedPermissionAssignmentDto[] UserPermissions{ get; set;}
    }
}
