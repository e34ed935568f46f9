/*
 * Display form of a sequence restriction: its id and name plus a NodePermissionDto value.
 */
using System;
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
namespace Zalvavia.docuBridge.ExplorerService.API.v9.Security
{
    public partial class NamedSequenceRestrictionDisplayDto 
    {
        public System.String RestrictionId{ get; set;}

        public System.String RestrictionName{ get; set;}

        /// <summary>
        /// Nullable here, unlike NamedSequenceRestrictionDto.Permission, so the value can be
        /// absent.
        /// </summary>
        public System.Nullable<NodePermissionDto> Permission{ get; set;}
    }
}
