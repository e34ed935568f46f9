/*
 * Ties an AttributePermissionsDto value to one attribute of one document type, both identified by
 * key only.
 */
using System;
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
namespace Zalvavia.docuBridge.ExplorerService.API.v9.Security
{
    public partial class NamedAttributePermissionDto 
    {
        public System.String DocumentTypeKey{ get; set;}

        public System.String AttributeKey{ get; set;}

        public AttributePermissionsDto Permission{ get; set;}
    }
}
