/*
 * Base for workflow activities: a string Guid and a name.
 */
using System;

namespace Zalvavia.Workflow.Engine.ExtensionContracts.v1
{
    public interface IWorkflowItem
    {
        string Guid { get; }
        string Name { get; }
    }
}
