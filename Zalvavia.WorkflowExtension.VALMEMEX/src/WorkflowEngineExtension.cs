/*
 * Stores the string "false" in the engine variable named by saveSuccessTo and, when reportError is
 * set, adds a finding for the action.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
namespace Zalvavia.Workflow.Extension.VALMEMEX
{
    public static class WorkflowEngineExtension
    {
        public static void AddFinding(this IWorkflowEngine engine, IWorkflowAction action, string saveSuccessTo,bool reportError, string subjectDetailsText, bool overrideActivitySubject, params string[] findingItems)
        {
            // Written regardless of reportError, even when no finding is reported.
            engine.SetVariable<string>(saveSuccessTo, "false");

            if (reportError)
            {                
                engine.Reporting.AddFinding(action, null, null, subjectDetailsText, overrideActivitySubject, false, false, findingItems);
            }
        }
    }
}
