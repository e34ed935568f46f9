/*
 * Provides cmdlets that scripts in the hosted runspace can call once this assembly is imported as
 * a module. Each cmdlet reads the engine or logger from static properties on
 * WorkflowExtensionPowerShell, which must be set before it runs, and writes its single result to
 * the pipeline.
 */
using System.Management.Automation;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Extension.PowerShell;

#region Cmdlets

[Cmdlet(VerbsCommon.Get, "BatchService")]
public class GetBatchService : Cmdlet
{
    [Parameter(Mandatory = false, Position = 1)]
    public string? ServiceInstanceName { get; set; }

    /// <summary>
    /// Passing true to WriteObject enumerates a collection result into separate pipeline objects.
    /// </summary>
    protected override void EndProcessing()
    {
        base.WriteObject(WorkflowExtensionPowerShell.CmdLetEngine!.GetJobManagementServicesClient(0), true);
    }
}

[Cmdlet(VerbsCommon.Get, "WorkflowService")]
public class GetWorkflowServiceClient: Cmdlet
{
    [Parameter(Mandatory = false, Position = 1)]
    public string? ServiceInstanceName { get; set; }

    protected override void EndProcessing()
    {
        base.WriteObject(WorkflowExtensionPowerShell.CmdLetEngine!.GetJobManagementServicesClient(0), true);
    }
}

[Cmdlet(VerbsCommon.Get, "eValidatorContainerListenerService" )]
public class GetContainerListenerService : Cmdlet
{
    [Parameter(Mandatory = false, Position = 1)]
    public string? ListenerId { get; set; }

    protected override void EndProcessing()
    {
        base.WriteObject(SetProxy(), true);
    }

    /// <summary>
    /// A failed lookup is logged and yields null, and that null is written to the pipeline instead
    /// of an error being raised.
    /// </summary>
    private IWorkflowEngineListener? SetProxy()
    {
        try
        {
            return WorkflowExtensionPowerShell.CmdLetEngine!.GetEngineListener(ListenerId);
        }
        catch (Exception e)
        {
            WorkflowExtensionPowerShell.CmdLetLogger!.LogError(e, $"Could not create proxy for WorkflowEngine (Listener)");
            return null;
        }
    }
}
#endregion
