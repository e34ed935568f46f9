namespace Zalvavia.Workflow.Engine.ExtensionContracts.v1
{
    /// <summary>
    /// Severity level with display name, colour and a counter of items at that level.
    /// </summary>
    public interface ISeverity
    {
        int Level { get; }
        string I18N { get; }
        string Name { get; }
        string Color { get; }
        int Counter { get; }
    }
}
