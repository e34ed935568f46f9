/*
 * Base for views with a view type, a title and a subtitle, plus execution and update URLs.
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
    public partial class ViewDto 
    {
        public ViewTypeDto ViewType{ get; set;}

        public System.String Title{ get; set;}

        public System.String Subtitle{ get; set;}

        /// <summary>
        /// AutoMapper skips this property and UpdateUrl, so the mapping leaves both URLs unset and
        /// other code has to fill them.
        /// </summary>
        [IgnoreMap]
        public System.String ExecutionUrl{ get; set;}

        [IgnoreMap]
        public System.String UpdateUrl{ get; set;}
    }
}
