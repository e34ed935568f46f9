/*
 * A PowerShell cmdlet that, once input processing ends, asks the workflow engine for a listener
 * with the optional ListenerId and writes it to the pipeline. The engine and logger come from
 * static fields that WorkflowExtensionPowerShell.Initialize sets, so it must have run first. Any
 * exception is logged and null is written instead.
 */
using System.Management.Automation;
using Microsoft.Extensions.Logging;
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.PowerShell;

[Cmdlet(VerbsCommon.Get, "WorkflowEngineListenerService")]
public class GetWorkflowEngineListenerClient : Cmdlet
{
        [Parameter(Mandatory = false, Position = 1)]
        public string ListenerId { get; set; }
        
        protected override void EndProcessing()
        {
            // The true flag makes PowerShell enumerate the result if it is a collection.
            WriteObject(SetProxy(), true);
        }

        private IWorkflowEngineListener? SetProxy()
        {      
            try
            {
                return WorkflowExtensionPowerShell.CmdLetEngine.GetEngineListener(ListenerId);
            }
            catch (Exception ex)
            {
                WorkflowExtensionPowerShell.CmdLetLogger.LogError(ex, "Could not create proxy for WorkflowEngine (Listener)");
                return null;
            }                       
        }
}
