/*
 * One dictionary entry: a key of any type, its display string and a CanSet flag.
 */
using System;
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
namespace Zalvavia.docuBridge.ExplorerService.API.v9
{
    public partial class DictionaryItemDto 
    {
        /// <summary>
        /// Typed as object, so keys of different runtime types can appear side by side in one list.
        /// </summary>
        public System.Object Key{ get; set;}

        public System.String Value{ get; set;}

        public System.Boolean CanSet{ get; set;}
    }
}
