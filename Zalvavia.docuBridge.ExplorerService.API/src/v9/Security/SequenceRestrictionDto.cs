/*
 * Describes a sequence restriction with an id, a name and a description.
 */
using System;
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
namespace Zalvavia.docuBridge.ExplorerService.API.v9.Security
{
    public partial class SequenceRestrictionDto 
    {
        public System.String Id{ get; set;}

        public System.String Name{ get; set;}

        public System.String Description{ get; set;}
    }
}
