namespace Zalvavia.Workflow.Engine.ExtensionContracts.v1.Models
{
    /// <summary>
    /// Values rise from most to least severe, Error being zero; Debug, added last, keeps the
    /// numbers of the others.
    /// </summary>
    public enum LogInfoType
    {
        Error = 0,
        Warning = 1,
        Info = 2,
        Trace = 3,
        Debug = 4
    }
}
