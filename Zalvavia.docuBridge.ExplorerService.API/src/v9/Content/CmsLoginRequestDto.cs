/*
 * Request body for logging into a CMS: the CMS id plus user name, password and domain; unlike
 * CmsLoginInformationDto it carries no descriptor.
 */
using System;
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
namespace Zalvavia.docuBridge.ExplorerService.API.v9.Content
{
    public partial class CmsLoginRequestDto 
    {
        public System.String CmsId{ get; set;}

        public System.String UserName{ get; set;}

        public System.String Password{ get; set;}

        public System.String Domain{ get; set;}
    }
}
