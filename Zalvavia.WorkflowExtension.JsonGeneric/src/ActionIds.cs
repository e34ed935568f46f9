/*
 * Holds the fixed identifier string the escape action returns as Id.
 */
using System;

namespace Zalvavia.Workflow.Extension.JsonGeneric
{
    public static class ActionIds
    {
        public static readonly String EscapeJsonString = "{24FDF41-FB2B-46E9-B4F5-0CF62C93B1A5}";
    }
}
