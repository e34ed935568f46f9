/*
 * Lists the permissions of one item, by id, in two forms: classic per-subject permissions and
 * access control lists; AclDto names each list by id and name.
 */
using System;
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
namespace Zalvavia.docuBridge.ExplorerService.API.v9
{
    public partial class PermissionDto 
    {
        public System.String ItemId{ get; set;}

        public ClassicPermissionDto[] Permissions{ get; set;}

        public AclDto[] Acls{ get; set;}
    }

    public partial class AclDto 
    {
        public System.String Id{ get; set;}

        public System.String Name{ get; set;}
    }
}
