/*
 * Bit-flag options for attribute update actions; None is zero, AutoLevel one.
 */
using System;

namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    [Flags]
    public enum AttributeUpdateActionOptionsDTO
    {
        None = 0,
        AutoLevel = 1,
    }
}
