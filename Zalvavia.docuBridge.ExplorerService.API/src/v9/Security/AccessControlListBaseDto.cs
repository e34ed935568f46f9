/*
 * Base for access control lists with id, name and description; KnownType names
 * AccessControlListDto and AccessControlListDisplayDto so DataContract serialization can handle
 * them through this base type.
 */
using System;
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
using System.Runtime.Serialization;
namespace Zalvavia.docuBridge.ExplorerService.API.v9.Security
{
    [KnownType(typeof(AccessControlListDto))]
    [KnownType(typeof(AccessControlListDisplayDto))]
    public partial class AccessControlListBaseDto 
    {
        public System.String Id{ get; set;}

        public System.String Name{ get; set;}

        public System.String Description{ get; set;}
    }
}
