/*
 * Fixed GUID whose string form is the invoke-module action's Id.
 */
using System;

namespace Zalvavia.Workflow.Extension.Modules
{
    public static class ActionIds
    {
        public static readonly Guid InvokeModule =
            new Guid("{7FE5C1FD-C590-4048-BBF2-B03C4F169A83}");
    }
}
