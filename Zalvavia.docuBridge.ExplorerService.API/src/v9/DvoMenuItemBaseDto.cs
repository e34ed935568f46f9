/*
 * Abstract base of a menu tree whose nodes are DvoMenuItemGroupDto or DvoMenuItemDto; KnownType
 * names both for DataContract serialization, and Newtonsoft JSON handling of the base goes through
 * CustomJsonInheritanceConverter.
 */
using System;
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
using System.Runtime.Serialization;
using Newtonsoft.Json;
namespace Zalvavia.docuBridge.ExplorerService.API.v9
{
    [JsonConverter(typeof(CustomJsonInheritanceConverter))]
    [KnownType(typeof(DvoMenuItemGroupDto))]
    [KnownType(typeof(DvoMenuItemDto))]
    public abstract partial class DvoMenuItemBaseDto 
    {
        public System.String Label{ get; set;}

        /// <summary>
        /// Defaults to true, so menu entries are enabled unless something sets this to false.
        /// </summary>
        public System.Boolean Enabled{ get; set;} = true;
    }
}
