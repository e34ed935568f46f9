namespace Zalvavia.Workflow.Extension.NeeS;

/// <summary>
/// Contains strongly typed action identifiers.
/// </summary>
public static class ActionIds
{
    /// <summary>
    /// Fixed identifiers; changing one gives the action a new identity in the engine.
    /// </summary>
    public static readonly Guid CheckNeeSCriterion14 = new("5B4E9859-7220-483B-A2F5-D849E7C4EF01");
    public static readonly Guid CheckVNeeS008009 = new("199F0B24-407C-4B77-BE93-98BCE54707AB");
}
