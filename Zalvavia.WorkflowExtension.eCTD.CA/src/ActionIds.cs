/*
 * Holds the fixed identifier that the check action returns as its Id string.
 */
namespace Zalvavia.Workflow.Extension.eCTD.CA;

public static class ActionIds
{
    public static readonly System.Guid CheckHistoryOfNodeExtensionAndSTF = System.Guid.Parse("{A055E318-97CD-4218-B02D-A3CA08437CD1}");
}
