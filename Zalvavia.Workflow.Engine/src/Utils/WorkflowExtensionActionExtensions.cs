using Zalvavia.Workflow.Engine.Extensions;

namespace Zalvavia.Workflow.Engine.Utils
{
    public static class WorkflowExtensionActionExtensions
    {
        /// <summary>
        /// Describes an action for logs as "Name (Id, Category)"; a missing action gives
        /// "no implementation".
        /// </summary>
        public static string ToHumanReadableString(this IWorkflowExtensionAction? action)
            => action == null ? "no implementation" : $"{action.Name} ({action.Id}, {action.Category})";
    }
}
