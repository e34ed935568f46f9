/*
 * One custom procedure entry with a description, id, URL, an operation mode and a nullable Enabled
 * flag.
 */
using System;
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
namespace Zalvavia.docuBridge.ExplorerService.API.v9
{
    public partial class CustomProcedureDto 
    {
        public System.String Description{ get; set;}

        /// <summary>
        /// Nullable, so it has three states: true, false, or null when no value was given.
        /// </summary>
        public System.Nullable<System.Boolean> Enabled{ get; set;}

        public OperationModeDto OperationMode{ get; set;}

        public System.String Id{ get; set;}

        public System.String Url{ get; set;}
    }
}
