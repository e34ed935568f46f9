/*
 * A ViewDto whose body is a list of view items.
 */
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
using AutoMapper;
namespace Zalvavia.docuBridge.ExplorerService.API.v9
{
    public partial class GenericViewDto : ViewDto
    {
        /// <summary>
        /// AutoMapper skips this property, so Items is filled outside the mapping.
        /// </summary>
        [IgnoreMap]
        public ViewItemDto[] Items{ get; set;}
    }
}
