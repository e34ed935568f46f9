/*
 * Base for operation parameters, holding only the string ids of the items the operation is given;
 * DvoOperationParametersDto extends it.
 */
using System;
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
namespace Zalvavia.docuBridge.ExplorerService.API.v9
{
    public partial class DvoOperationParametersBaseDto 
    {
        public System.String[] Ids{ get; set;}
    }
}
