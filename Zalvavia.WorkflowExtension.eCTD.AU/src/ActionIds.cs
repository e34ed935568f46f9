/*
 * Fixed GUIDs that identify the extension's actions; each action's Id property returns one of
 * these as a string, so changing a value changes that action's identifier.
 */
namespace Zalvavia.Workflow.Extension.eCTD.AU;

public static class ActionIds
{
    public static readonly Guid CheckWithdrawalConstraints = new Guid("{6C7D01AC-EDD4-48AB-B659-58C0AEDD82C8}");
    public static readonly Guid CheckEnvelopeCodes = new Guid("{4D47FB9A-849E-4D4D-970F-82380C8B6FB7}");
    public static readonly Guid GetOperationHistoryPerNode = new Guid("{052F8812-D0E5-4DEA-81E5-9CCAC89F87F8}");
    public static readonly Guid GetRegulatoryActivityOperations = new Guid("{072BB7FE-2181-45F2-BF47-B37D06637AB7}");
}
