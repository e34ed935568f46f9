/*
 * Display form of an assignment: the full subject with id, name and description, and the
 * permission as an id and name reference.
 */
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
namespace Zalvavia.docuBridge.ExplorerService.API.v9.Security
{
    public partial class NamedPermissionAssignmentDisplayDto 
    {
        public PermissionSubjectDto Subject{ get; set;}

        public NamedPermissionReferenceDto Permission{ get; set;}
    }
}
