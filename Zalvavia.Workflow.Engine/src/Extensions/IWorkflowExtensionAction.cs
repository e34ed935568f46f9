using System.Collections.Generic;
using Zalvavia.Workflow.Engine.Profiles;

namespace Zalvavia.Workflow.Engine.Extensions;

/// <summary>
/// This interface is used for an <see cref="IWorkflowAction"/>, where <see cref="IWorkflowAction.Implementation"/> is an instance of <see cref="IWorkflowExtensionAction"/>.
/// </summary>
public interface IWorkflowExtensionAction
{
    /// <summary>
    /// The <see cref="IWorkflowExtension"/> this action belongs to.
    /// </summary>
    IWorkflowExtension Extension { get; }

    /// <summary>
    /// A workflow-wide unique identifier for this action.
    /// Suggested format "&lt;extension-name&gt;:&lt;action-name&gt;", f.e. "data:concatenate"
    /// </summary>
    string Id { get; }

    /// <summary>
    /// Generic category to describe the goal of this action, f.e. "data.transform"
    /// </summary>
    string Category { get; }

    /// <summary>
    /// User facing early description, f.e. "Concatenate text"
    /// </summary>
    string Subject { get; }

    /// <summary>
    /// User facing internal naming, f.e. "Concatenate"
    /// </summary>
    string Name { get; }

    /// <summary>
    /// List of user facing naming of this actions' parameters, f.e. [ "Target Variable", "Text to concatenate" ]
    /// </summary>
    IEnumerable<string> Parameters { get; }

    /// <summary>
    /// The license key for the <see cref="IWorkflowAction"/> this implementation belongs to.
    /// </summary>
    string? LicenseKey { get; }

    /// <summary>
    /// Method to be called when executing the <see cref="IWorkflowAction"/> this implementation belongs to.
    /// </summary>
    void Execute(IWorkflowAction action, IActionParameters parameters);
}
