/*
 * A suggested version number together with the version entries it relates to.
 */
using System.Collections.Generic;

namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    public class SuggestedVersionDTO
    {
        public string VersionNo { get; set; }
        public IEnumerable<VersionInfoDTO> Items { get; set; }
    }
}
