/*
 * Holds document, version and object counts paired with an info object type.
 */
using System.Diagnostics.CodeAnalysis;
using Zalvavia.docuBridge;

namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    public class DVOCountDTO
    {
        public InfoObjectType ObjectType { get; set; }

        public int DocumentCount { get; set; }

        public int VersionCount { get; set; }

        public int ObjectCount { get; set; }
    }
}
