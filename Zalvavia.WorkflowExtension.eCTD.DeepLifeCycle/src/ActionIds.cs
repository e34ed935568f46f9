/*
 * Holds the fixed GUID whose string form CheckLifeCycleAction reports as its Id.
 */
namespace Zalvavia.Workflow.Extension.eCTD.DeepLifeCycle;

public static class ActionIds
{
    public static readonly Guid CheckLifeCycle = new("{CDFD4701-32D6-423A-BA5C-64492DE17907}");
}
