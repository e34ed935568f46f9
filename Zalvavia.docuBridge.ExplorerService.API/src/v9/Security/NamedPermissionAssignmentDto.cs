/*
 * Assigns a named permission, by its string id, to a subject given by its integer id.
 */
using System;
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
namespace Zalvavia.docuBridge.ExplorerService.API.v9.Security
{
    public partial class NamedPermissionAssignmentDto 
    {
        public System.Int32 SubjectId{ get; set;}

        public System.String PermissionId{ get; set;}
    }
}
