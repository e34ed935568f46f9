/*
 * Produces a read-only collection of workflow extensions.
 */
using System.Collections.Generic;

namespace Zalvavia.Workflow.Engine.Extensions;

public interface IWorkflowExtensionFactory
{
    IReadOnlyCollection<IWorkflowExtension> CreateExtensions();
}
