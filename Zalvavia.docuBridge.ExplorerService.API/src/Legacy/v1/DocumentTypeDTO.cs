/*
 * Describes a document type: key, description, whether it is a system type, and its attribute
 * types.
 */
using System.Collections.Generic;

namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    public class DocumentTypeDTO
    {
        public string Key { get; set; }

        public string Description { get; set; }

        public bool IsSystemType { get; set; }

        public IEnumerable<AttributeTypeDTO> Attributes { get; set; }
    }
}
