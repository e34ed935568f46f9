using System;

namespace Zalvavia.Workflow.Engine.ExtensionContracts.v1.SystemExtensions
{
    public static class WorkflowEngineExtensions
    {
        /// <summary>
        /// An error raised outside any action (for example while cleaning up), so there is no
        /// action to report it on: it goes to the engine's log as an error.
        /// </summary>
        public static void HandleError(this IWorkflowEngine engine, Exception caused, string message)
            => engine.GetEngineListener().Log($"{message}: {caused.Message}", true);
    }
}
