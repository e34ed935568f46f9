/*
 * Display form of a named permission: the base id, name and description, plus document, version
 * and object permissions, and attribute permissions and sequence restrictions in display forms
 * that carry names alongside keys.
 */
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
namespace Zalvavia.docuBridge.ExplorerService.API.v9.Security
{
    public partial class NamedPermissionDisplayDto : NamedPermissionBaseDto
    {
        public DocumentPermissionsDto DocumentPermissions{ get; set;}

        public VersionPermissionsDto VersionPermissions{ get; set;}

        public ObjectPermissionsDto ObjectPermissions{ get; set;}

        public NamedAttributePermissionDisplayDto[] AttributePermissions{ get; set;}

        public NamedSequenceRestrictionDisplayDto[] SequenceRestrictions{ get; set;}
    }
}
