namespace Zalvavia.Workflow.Engine.ExtensionContracts.v1
{
    /// <summary>
    /// Categories an action reports as its <see cref="IWorkflowExtensionAction.Category"/> (by name).
    /// </summary>
    public enum ActionCategory
    {
        Internal
    }
}
