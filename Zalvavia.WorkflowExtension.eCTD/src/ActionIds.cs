/*
 * Holds the fixed GUIDs that each eCTD action returns, as a string, from its Id property, so that
 * the engine can tell the four actions apart.
 */
using System;

namespace Zalvavia.Workflow.Extension.eCTD;

public static class ActionIds
{
    #region Actions

    public static readonly Guid CheckAppFolder =
        new("{55DFCEFD-8584-43CF-87F5-498AA969A3A9}");

    public static readonly Guid CheckSequenceNumber =
        new("{5AA429E2-9AC2-4A6F-ADB8-6D7415F94763}");

    public static readonly Guid GetLeafIDByHREF =
        new("{277C1337-FCD1-4031-9B4C-C5B114B0A280}");

    public static readonly Guid ResolveFileReference =
        new("{610FEEDD-DD14-46F9-A091-8E88ED8A2EEC}");

    #endregion Actions
}
