/*
 * Action parameters joining both IParameters contracts, with optional ModParams.
 */
namespace Zalvavia.Workflow.Engine.Extensions;

/// <inheritdoc />
public interface IActionParameters : IParameters, ExtensionContracts.v1.IParameters
{
    ExtensionContracts.v1.IModParameters? ModParams { get; }
}
