namespace Zalvavia.Workflow.Extension.PowerShell;

/// <summary>
/// Action ids in the GUID string form the engine looks actions up by; profiles name them, so they stay fixed.
/// </summary>
public static class ActionIds
{
    public const string PowerShellSimplified = "6dac5fe1-3630-4132-8013-4667ffe729e8";
    public const string PowerShellSimplifiedHosted = "ee7c91e4-aa98-46a4-b947-65756a9159e8";
}
