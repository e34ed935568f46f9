/*
 * Holds one validation error for an attribute value: the message text and a severity level from
 * AttributeValidationErrorSeverityDto.
 */
using System;
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
namespace Zalvavia.docuBridge.ExplorerService.API.v9
{
    public partial class AttributeValidationErrorDto 
    {
        public System.String Message{ get; set;}

        public AttributeValidationErrorSeverityDto Severity{ get; set;}
    }
}
