namespace Zalvavia.Workflow.Engine.Extensions;

/// <inheritdoc />
public interface IActionParameters : IParameters, ExtensionContracts.v1.IParameters
{
    /// <summary>
    /// Null when no mod parameters apply.
    /// </summary>
    IModParameters? ModParams { get; }
}
