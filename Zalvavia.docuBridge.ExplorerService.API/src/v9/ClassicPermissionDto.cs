/*
 * Assigns a PermissionsDto value to one subject, identified by a subject type and an integer id,
 * with the subject's name carried alongside for display.
 */
using System;
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
namespace Zalvavia.docuBridge.ExplorerService.API.v9
{
    public partial class ClassicPermissionDto 
    {
        public PermissionSubjectTypeDto SubjectType{ get; set;}

        public System.Int32 SubjectId{ get; set;}

        public PermissionsDto Value{ get; set;}

        public System.String SubjectName{ get; set;}
    }
}
