/*
 * A ViewDto that reports selected items at three levels, namely documents, versions and objects,
 * each with ids and counts.
 */
using System;
using Zalvavia.docuBridge.ExplorerService.API.v9;
using Zalvavia.docuBridge.ExplorerService.API.v9.Security;
using Zalvavia.docuBridge.ExplorerService.API.v9.Report;
using Zalvavia.docuBridge.ExplorerService.API.v9.FileRepository;
using Zalvavia.docuBridge.ExplorerService.API.v9.Content;
namespace Zalvavia.docuBridge.ExplorerService.API.v9
{
    public partial class DvoLeveledViewDto : ViewDto
    {
        /// <summary>
        /// DocumentInfoDto derives from VersionInfoDto, which derives from InfoObjectInfoDto, so
        /// this entry carries Ids, ObjectCount, VersionCount and DocumentCount.
        /// </summary>
        public DvoLeveledViewDto.DocumentInfoDto Documents{ get; set;}

        /// <summary>
        /// Carries Ids, ObjectCount and VersionCount through inheritance, but has no DocumentCount.
        /// </summary>
        public DvoLeveledViewDto.VersionInfoDto Versions{ get; set;}

        public DvoLeveledViewDto.InfoObjectInfoDto Objects{ get; set;}

        public partial class InfoObjectInfoDto 
        {
            public System.String[] Ids{ get; set;}

            public System.Int32 ObjectCount{ get; set;}
        }

        public partial class VersionInfoDto : InfoObjectInfoDto
        {
            public System.Int32 VersionCount{ get; set;}
        }

        public partial class DocumentInfoDto : VersionInfoDto
        {
            public System.Int32 DocumentCount{ get; set;}
        }
    }
}
