/*
 * A leaf of the menu tree: a label and an enabled flag from the base class, plus an operation
 * mode, id and URL, as in DvoFunctionDto.
 */
using System;
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
namespace Zalvavia.docuBridge.ExplorerService.API.v9
{
    public partial class DvoMenuItemDto : DvoMenuItemBaseDto
    {
        public OperationModeDto OperationMode{ get; set;}

        public System.String Id{ get; set;}

        public System.String Url{ get; set;}
    }
}
