/*
 * Presents an action supplied by a v1 contract extension as an engine workflow action. Its
 * metadata properties read straight from the wrapped action. Execute wraps the engine action and
 * parameters in v1 adapters before delegating, and Extension records the extension adapter that
 * created this action.
 */
using System.Collections.Generic;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Engine.Extensions.v1;

/// <inheritdoc />
public class WorkflowExtensionActionAdapter(IWorkflowExtension extension, ExtensionContracts.v1.IWorkflowExtensionAction baseAction)
    : IWorkflowExtensionAction
{
    private readonly ExtensionContracts.v1.IWorkflowExtensionAction _baseAction = baseAction;

    public IWorkflowExtension Extension { get; } = extension;
    public string Id => _baseAction.Id;
    public string Category => _baseAction.Category;
    public string Subject => _baseAction.Subject;
    public string Name => _baseAction.Name;
    public IEnumerable<string> Parameters => _baseAction.Parameters;
    public string LicenseKey => _baseAction.LicenseKey;

    /// <summary>
    /// New adapter objects are created for every call, so nothing is cached between executions.
    /// </summary>
    public void Execute(Profiles.IWorkflowAction action, IActionParameters parameters) =>
        _baseAction.Execute(new WorkflowActionAdapter(action), new ActionParametersAdapter(parameters));

    /// <inheritdoc />
    public override string ToString() => $"Contracts V1 Action Adapter for '{_baseAction.GetType().FullName}'";
}
