namespace Zalvavia.Workflow.Engine.Profiles;

/// <summary>
/// One parameter of an action as the profile holds it. EnableUserEdit allows changing Value
/// outside advanced mode; Regex and Type describe the expected value for editors.
/// </summary>
public class ActionParameter(string name, bool enableUserEdit, string regex, string type, string value)
{
    public string Name { get; } = name;
    public bool EnableUserEdit { get; } = enableUserEdit;
    public string Regex { get; } = regex;
    public string Type { get; } = type;
    public string Value { get; set; } = value;

    /// <summary>
    /// The action this parameter belongs to; the profile reader sets it.
    /// </summary>
    public IWorkflowAction Action { get; set; } = null!;
}
