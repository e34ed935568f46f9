/*
 * Bundles login details for a CMS entry: an id and descriptor for the entry, plus username,
 * password and domain, all as plain strings.
 */
using System;
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
namespace Zalvavia.docuBridge.ExplorerService.API.v9
{
    public partial class CmsLoginInformationDto 
    {
        public System.String Id{ get; set;}

        public System.String Descriptor{ get; set;}

        public System.String Username{ get; set;}

        /// <summary>
        /// Held as plain text in this object and in any serialized form of it.
        /// </summary>
        public System.String Password{ get; set;}

        public System.String Domain{ get; set;}
    }
}
