/*
 * Wraps an engine activity for extensions; ReportingAdapter unwraps BaseActivity when it updates a
 * severity.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;
using System.Collections.Generic;

namespace Zalvavia.Workflow.Engine.Extensions.v1
{
    public class WorkflowActivityAdapter : IWorkflowActivity
    {
        public Profiles.IWorkflowActivity BaseActivity { get; }
        public string Id => BaseActivity.Id;

        public string Guid => BaseActivity.Guid;

        /// <summary>
        /// ReportColumns and Name are read by casting the wrapped activity to the contract
        /// interfaces, so the engine activity must implement them, or these getters throw
        /// InvalidCastException.
        /// </summary>
        public IEnumerable<string> ReportColumns => ((IWorkflowActivity)BaseActivity).ReportColumns;

        public bool IsLoopInit => this.BaseActivity.IsLoopInit;

        public string Name => ((IWorkflowItem)BaseActivity).Name;

        public WorkflowActivityAdapter(Profiles.IWorkflowActivity baseActivity)
        {
            BaseActivity = baseActivity;
        }
    }
}
