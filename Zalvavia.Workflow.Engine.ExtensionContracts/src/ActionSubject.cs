namespace Zalvavia.Workflow.Engine.ExtensionContracts.v1
{
    /// <summary>
    /// Subjects an action reports as its <see cref="IWorkflowExtensionAction.Subject"/> (by name).
    /// </summary>
    public enum ActionSubject
    {
        Reporting
    }
}
