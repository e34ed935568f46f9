using System.Collections.Generic;

namespace Zalvavia.docuBridge.SubmissionService.API.Legacy.v1
{
    /// <summary>
    /// One page of view items; ResultId is set while further pages remain.
    /// </summary>
    public class ItemResultDTO
    {
        public IEnumerable<ViewItemDTO> Items { get; set; }

        public string ResultId { get; set; }
    }
}
