/*
 * Storage form of a named permission: the same document, version and object permissions as the
 * display form, but attribute permissions and sequence restrictions refer to their targets by key
 * and id only.
 */
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
namespace Zalvavia.docuBridge.ExplorerService.API.v9.Security
{
    public partial class NamedPermissionDto : NamedPermissionBaseDto
    {
        public DocumentPermissionsDto DocumentPermissions{ get; set;}

        public VersionPermissionsDto VersionPermissions{ get; set;}

        public ObjectPermissionsDto ObjectPermissions{ get; set;}

        public NamedAttributePermissionDto[] AttributePermissions{ get; set;}

        public NamedSequenceRestrictionDto[] SequenceRestrictions{ get; set;}
    }
}
