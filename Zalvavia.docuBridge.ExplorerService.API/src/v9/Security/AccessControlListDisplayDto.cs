/*
 * Display form of an access control list: the public permission as an id and name reference, and
 * group and user assignments that carry subject details and permission references.
 */
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
namespace Zalvavia.docuBridge.ExplorerService.API.v9.Security
{
    public partial class AccessControlListDisplayDto : AccessControlListBaseDto
    {
        public NamedPermissionReferenceDto PublicPermission{ get; set;}

        public NamedPermissionAssignmentDisplayDto[] GroupPermissions{ get; set;}

        public NamedPermissionAssignmentDisplayDto[] UserPermissions{ get; set;}
    }
}
