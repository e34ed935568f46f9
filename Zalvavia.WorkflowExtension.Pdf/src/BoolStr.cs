namespace Zalvavia.Workflow.Extension.Pdf;

/// <summary>
/// The text written to result variables for yes and no ("True", "False").
/// </summary>
public static class BoolStr
{
    public static readonly string True = bool.TrueString;
    public static readonly string False = bool.FalseString;
}
