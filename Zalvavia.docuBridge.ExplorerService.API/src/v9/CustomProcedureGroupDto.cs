/*
 * Groups custom procedures under one description.
 */
using System;
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
namespace Zalvavia.docuBridge.ExplorerService.API.v9
{
    public partial class CustomProcedureGroupDto 
    {
        public System.String Description{ get; set;}

        /// <summary>
        /// Entries keep the order in which they are given, and the array itself may be null when
        /// none are set.
        /// </summary>
        public CustomProcedureDto[] Procedures{ get; set;}
    }
}
