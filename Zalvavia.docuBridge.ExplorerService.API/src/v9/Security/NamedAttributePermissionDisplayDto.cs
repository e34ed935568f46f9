/*
 * Display form of an attribute permission: document type and attribute, each by key and name, the
 * attribute level and a permission value.
 */
using System;
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
namespace Zalvavia.docuBridge.ExplorerService.API.v9.Security
{
    public partial class NamedAttributePermissionDisplayDto 
    {
        public System.String DocumentTypeKey{ get; set;}

        public System.String DocumentTypeName{ get; set;}

        public System.String AttributeKey{ get; set;}

        public System.String AttributeName{ get; set;}

        public AttributeLevelDto AttributeLevel{ get; set;}

        /// <summary>
        /// Nullable, unlike NamedAttributePermissionDto.Permission, so here the permission can be
        /// absent.
        /// </summary>
        public System.Nullable<AttributePermissionsDto> Permission{ get; set;}
    }
}
