/*
 * Holds the fixed GUID that identifies the custom form action.
 */
using System;

namespace Zalvavia.Workflow.Extension.WebAccess;

public static class ActionIds
{
    public static readonly Guid CustomForm = new Guid("{485E982C-622F-499D-A8F5-393A97A65B7A}");
}
