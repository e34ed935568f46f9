/*
 * Describes one function by id and URL, with its operation mode and a nullable Enabled flag; it
 * has the same fields as CustomProcedureDto except the description.
 */
using System;
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
namespace Zalvavia.docuBridge.ExplorerService.API.v9
{
    public partial class DvoFunctionDto 
    {
        public System.Nullable<System.Boolean> Enabled{ get; set;}

        public OperationModeDto OperationMode{ get; set;}

        public System.String Id{ get; set;}

        public System.String Url{ get; set;}
    }
}
