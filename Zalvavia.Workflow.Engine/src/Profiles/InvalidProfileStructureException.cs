namespace Zalvavia.Workflow.Engine.Profiles;

/// <summary>
/// Raised when the items of a loaded profile are not nested as the engine requires.
/// </summary>
public class InvalidProfileStructureException(string message) : Exception(message);
