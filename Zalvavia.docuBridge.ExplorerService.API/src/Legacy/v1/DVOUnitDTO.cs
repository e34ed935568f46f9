/*
 * Bundles a document, a version and an info object into one unit.
 */
using System;

namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    public class DVOUnitDTO
    {
        public DocumentDTO Document { get; set; }

        public VersionDTO Version { get; set; }

        public InfoObjectDTO Object { get; set; }
    }
}
