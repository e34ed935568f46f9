/*
 * Describes a permission subject with an integer id, a name and a description; the id is an Int32,
 * the same type as SubjectId in NamedPermissionAssignmentDto.
 */
using System;
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
namespace Zalvavia.docuBridge.ExplorerService.API.v9.Security
{
    public partial class PermissionSubjectDto 
    {
        public System.Int32 Id{ get; set;}

        public System.String Name{ get; set;}

        public System.String Description{ get; set;}
    }
}
