/*
 * A ViewDto for running a custom procedure, adding the parameter attributes to fill in and an
 * AuthenticateUser string.
 */
using System;
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
using AutoMapper;
namespace Zalvavia.docuBridge.ExplorerService.API.v9
{
    public partial class CustomProcedureViewDto : ViewDto
    {
        /// <summary>
        /// AutoMapper skips this property, so the parameters have to be filled in by separate code
        /// after mapping.
        /// </summary>
        [IgnoreMap]
        public AttributeDto[] Parameters{ get; set;}

        public System.String AuthenticateUser{ get; set;}
    }
}
