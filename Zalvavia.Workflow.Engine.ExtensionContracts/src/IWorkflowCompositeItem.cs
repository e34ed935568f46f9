using System;

namespace Zalvavia.Workflow.Engine.ExtensionContracts.v1
{
    /// <summary>
    /// Group item in the profile tree, identified only by Guid.
    /// </summary>
    public interface IWorkflowCompositeItem
    {
        string Guid { get; }
    }
}
