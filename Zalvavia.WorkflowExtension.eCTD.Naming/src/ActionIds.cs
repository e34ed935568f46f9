/*
 * Fixed GUIDs identifying the three eCTD naming check actions; each action reports the string form
 * of one as its Id.
 */
using System;

namespace Zalvavia.Workflow.Extension.eCTD.Naming;

public static class ActionIds
{
    public static readonly Guid Check_eCTD_FileExtensions = Guid.Parse("{CC85AE6F-A6D0-436C-8BA1-1CAF662297A1}");
    public static readonly Guid Check_eCTD_FileReuse = Guid.Parse("{790B1301-DE63-456C-835C-919DFB722B32}");
    public static readonly Guid Check_eCTD_Naming = Guid.Parse("{7B2D8369-32CC-405C-878B-866478AE9058}");
}
