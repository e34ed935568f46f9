namespace Zalvavia.Workflow.Extension.eCTD.EU;

/// <summary>
/// Contains GUIDs for all actions in the extension.
/// </summary>
public static class ActionIds
{
    /// <summary>
    /// Fixed action id; changing it gives the engine a different action.
    /// </summary>
    public static readonly System.Guid CheckM223Qos = System.Guid.Parse("{68DA3C26-9C33-4A54-89BC-24D7B98BAA9F}");
}
