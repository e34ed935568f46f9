namespace Zalvavia.Workflow.Engine.Extensions;

/// <summary>
/// Options bound from the "Extensions" section of the host configuration; the extension
/// folders themselves come from the engine configuration (ExtensionDirectories).
/// </summary>
public class ExtensionLoadingOptions
{
}
