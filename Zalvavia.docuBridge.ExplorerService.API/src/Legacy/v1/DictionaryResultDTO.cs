/*
 * Pairs a dictionary's description with the items it returns.
 */
using System.Collections;
using System.Collections.Generic;

namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    public class DictionaryResultDTO
    {
        public IEnumerable<DictionaryItemDTO> Items { get; set; }
        public DictionaryDTO Dictionary { get; set; }
    }
}
