/*
 * Wraps an engine action for extensions, and keeps the wrapped action public so that the other
 * adapters can unwrap it when passing it back to the engine.
 */
using Zalvavia.Workflow.Engine.Extensions;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using System;

namespace Zalvavia.Workflow.Engine.Extensions.v1
{
    public class WorkflowActionAdapter : IWorkflowAction
    {
        public Profiles.IWorkflowAction BaseAction { get; }

        public string Id => BaseAction.Guid;

        public string ReportSubject => BaseAction.ReportSubject;

        public IWorkflowActivity Activity { get; }

        public WorkflowActionAdapter(Profiles.IWorkflowAction baseAction)
        {
            BaseAction = baseAction;
            // The activity wrapper is built once here, so Activity always returns the same object,
            // tied to the action's activity at construction time.
            Activity = new WorkflowActivityAdapter(baseAction.Activity);
        }
    }
}
