/*
 * Gives one sequence restriction, identified by id, a NodePermissionDto value.
 */
using System;
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
namespace Zalvavia.docuBridge.ExplorerService.API.v9.Security
{
    public partial class NamedSequenceRestrictionDto 
    {
        public System.String RestrictionId{ get; set;}

        public NodePermissionDto Permission{ get; set;}
    }
}
