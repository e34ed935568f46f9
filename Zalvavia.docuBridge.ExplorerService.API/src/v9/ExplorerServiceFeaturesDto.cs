/*
 * Maps feature names to on or off flags.
 */
using System;
using System.Collections.Generic;
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
namespace Zalvavia.docuBridge.ExplorerService.API.v9
{
    public partial class ExplorerServiceFeaturesDto 
    {
        /// <summary>
        /// Using the dictionary indexer with a name that is not present throws
        /// KeyNotFoundException, while TryGetValue returns false for such a name.
        /// </summary>
        public System.Collections.Generic.Dictionary<System.String, System.Boolean> Features{ get; set;}
    }
}
