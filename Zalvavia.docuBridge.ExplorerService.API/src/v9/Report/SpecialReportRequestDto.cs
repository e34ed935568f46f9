/*
 * Carries report settings as a ParameterDictionaryDto, which maps string keys to object values.
 */
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
namespace Zalvavia.docuBridge.ExplorerService.API.v9.Report
{
    public partial class SpecialReportRequestDto 
    {
        public ParameterDictionaryDto Settings{ get; set;}
    }
}
