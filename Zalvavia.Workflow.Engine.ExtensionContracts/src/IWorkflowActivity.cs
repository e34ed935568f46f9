using System.Collections.Generic;

namespace Zalvavia.Workflow.Engine.ExtensionContracts.v1
{
    /// <summary>
    /// Workflow activity; IsLoopInit marks an activity that starts a loop.
    /// </summary>
    public interface IWorkflowActivity : IWorkflowItem
    {
        string Id { get; }
        IEnumerable<string> ReportColumns { get; }
        bool IsLoopInit { get; }
    }
}
