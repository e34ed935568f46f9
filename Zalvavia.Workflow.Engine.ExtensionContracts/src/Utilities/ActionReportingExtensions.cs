namespace Zalvavia.Workflow.Engine.ExtensionContracts.v1.Utilities
{
    /// <summary>
    /// Reporting helpers for actions; imported statically by the General extension, which calls
    /// none of them yet, so it holds no members.
    /// </summary>
    public static class ActionReportingExtensions
    {
    }
}
