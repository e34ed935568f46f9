/*
 * Combinable creation flags; each option occupies its own bit, so values can be OR-ed together.
 */
using System;

namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    [Flags]
    public enum CreateOptions
    {
        None = 0,
        SetCurrentVersion = 0x01,
        Template = 0x02,
        Group = 0x04,
        UsePassedObjectID = 0x08
    }
}
