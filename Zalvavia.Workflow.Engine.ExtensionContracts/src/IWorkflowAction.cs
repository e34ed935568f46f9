namespace Zalvavia.Workflow.Engine.ExtensionContracts.v1
{
    /// <summary>
    /// One action inside an activity, with the subject used for its report entries.
    /// </summary>
    public interface IWorkflowAction
    {
        string Id { get; }
        string ReportSubject { get; }
        IWorkflowActivity Activity { get; }
    }
}
