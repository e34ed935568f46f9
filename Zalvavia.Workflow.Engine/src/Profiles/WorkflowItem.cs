using System;
using System.Drawing;
using System.Linq;
using System.Threading;
using Zalvavia.Workflow.Engine.Extensions;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Engine.Profiles;

/// <summary>
/// A base class from which all actions, framework flows and groupping based flows are derived.
/// <br/><br/>
/// The following statements explains the main attributes of a workflow item<br/>
/// <ol>
/// <li>
/// Each item has a unique GUID that binds it to the GUI elements on the workflow modeller
/// </li>
/// <li>
/// Each item belongs to its parent. The parent can be a<br/>
/// <ol>
/// <li>icon on the profile</li>
/// <li>a group entry on the profile</li>
/// <li>IF-ELSE condition definition on the profile</li>
/// <li>a Loop definition within the profile</li>
/// </ol>
/// </li>
/// <li>
/// Each item might have another item at the profile level that is defined as its preceding item. The item will be executed only when the preceding item is successfully executed.
/// </li>
/// <li>
/// Each item might have another item at the profile level defined as its following item. The engine will continue with the following item once the item completes execution.
/// </li>
/// </ol>
/// <br/>
/// 
/// <img src="../../../../Documentation/WorkflowOptions.jpg" />
/// </summary>
public abstract class WorkflowItem : IWorkflowItem
{
    /// <summary>
    /// The engine that is used to execute the workflow, variable space other commonly used objects.
    /// </summary>
    protected readonly IEngineContainer Engine;

    /// <summary>
    /// This logger allows the action implementation to write action specific messages to the log at runtime.
    /// </summary>
    protected readonly ILogger Logger;

    //<summary>
    //indicate how many times this item has been completed successfully, either when running or skipping
    //</summary>
    private int _completions;

    /// <summary>
    /// A base class from which all actions, framework flows and groupping based flows are derived.
    /// <br/><br/>
    /// The following statements explains the main attributes of a workflow item<br/>
    /// <ol>
    /// <li>
    /// Each item has a unique GUID that binds it to the GUI elements on the workflow modeller.
    /// </li>
    /// <li>
    /// Each item belongs to its parent. The parent can be a<br/>
    /// <ol>
    /// <li>icon on the profile</li>
    /// <li>a group entry on the profile</li>
    /// <li>IF-ELSE condition definition on the profile</li>
    /// <li>a Loop definition within the profile</li>
    /// </ol>
    /// </li>
    /// <li>
    /// Each item might have another item at the profile level that is defined as its preceding item. The item will be executed only when the preceding item is successfully executed.
    /// </li>
    /// <li>
    /// Each item might have another item at the profile level defined as its following item. The engine will continue with the following item once the item completes execution.
    /// </li>
    /// </ol>
    /// <br/>
    ///
    /// <img src="../../../../Documentation/WorkflowOptions.jpg" />
    /// </summary>
    protected WorkflowItem(ILogger logger, IEngineContainer engine, bool isLoopContext)
    {
        Logger = logger;
        Engine = engine;

        IsLoopContext = isLoopContext;
    }

    /// <summary>
    /// The item parent based on definition in the profile.
    /// </summary>
    /// <remarks>This value is set by the engine.</remarks>
    public IWorkflowCompositeItem Parent { get; set; }

    /// <summary>
    /// Return "Parent" if parent is not an "if-else" otherwise returns parent.Parent
    /// </summary>
    public IWorkflowCompositeItem ParentExcludingConditions
    {
        get
        {
            // This walks up through nested conditions. The result is null if the chain of parents
            // ends before a non-condition parent is found.
            var parent = Parent;
            // ReSharper disable once LoopVariableIsNeverChangedInsideLoop - used for skipping conditions
            while (parent is WorkflowCondition) parent = parent.Parent;

            return parent;
        }
    }

    /// <summary>
    /// Gets or sets the Guid for this workflow item.
    /// </summary>
    public string Guid { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets workflow action unique identifier. If the action execute more than once in the profile, this 
    /// attribute must have the same value.
    /// </summary>
    /// <value>The identifier.</value>
    public string Id { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the name for the action. When the value is preceded with "[i18n]" the rest of the string 
    /// is viewed as a property XML item ID and the engine resolves the value for it based on the current thread 
    /// language preferences.
    /// </summary>
    /// <value>The name.</value>
    public string Name { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets a value determining wheather the action will participate in the execution of the profile.
    /// </summary>
    /// <value><c>true</c> if this instance is enabled; otherwise, <c>false</c>.</value>
    public bool IsEnabled { get; set; } = true;

    /// <summary>
    /// value indicating that this items was already completed
    /// </summary>
    public bool IsCompleted { get; set; }

    /// <summary>
    /// Get the number of times the item was completed successfully. 
    /// </summary>
    public int Completions
    {
        get => _completions;
        set => _completions = value;
    }

    /// <summary>
    /// value indicating that this items was aborted for some reason.
    /// </summary>
    public bool IsAborted { set; get; }

    /// <summary>
    /// True if this item is configured in the workflow with an exit point.
    /// </summary>
    public bool IsExitPoint { set; get; }

    /// <summary>
    /// True if this item is configured with a breakpoint
    /// </summary>
    public bool IsBreakPoint { set; get; }

    /// <summary>
    /// True if at any level from the item hierarchy to the root node,a LOOP is mentioned
    /// </summary>
    public bool IsLoopContext { get; }

    /// <summary>
    /// True if item is running or was marked "skip" on the workflow configuration.
    /// <br/>
    /// Note. If this attribute is true then IsEnabled and Condition are ignored.
    /// </summary>
    public bool IsSkipped { set; get; }

    /// <summary>
    /// Gets or sets the workflow action unique identifier of the item that will be processed prior to this one
    /// </summary>
    public string PreviousItem { get; set; } = string.Empty;

    /// <summary>
    /// Gets or sets the workflow action unique identifier of the item that will cause the step progression to this item if it completed successfully
    /// </summary>
    public string NextItem { get; set; } = string.Empty;

    /// <summary>
    /// This method is called by the engine to execute the action.
    /// </summary>
    public abstract void Execute(ModParams modParams);

    /// <summary>
    /// An item is executed at least once when it is in a LOOP.
    /// When true it indicates that the item was already executed
    /// </summary>
    public bool IsExecutedAtLeastOnceWhenInLoop { get; set; }

    /// <summary>
    /// The condition used to check whether the action execution will be performed or skipped.
    /// </summary>
    public string Condition { get; set; } = string.Empty;

    /// <summary>
    /// Condition expression and results visualization
    /// </summary>
    public string ConditionHelp { get; set; } = string.Empty;

    /// <summary>
    /// Item size on profile modeller
    /// </summary>
    public Rectangle Size { get; set; }

    /// <summary>
    /// Item label size on profile modeller
    /// </summary>
    public Rectangle SizeCondition { get; set; }

    /// <summary>
    /// Item comment size on profile modeller
    /// </summary>
    public Rectangle SizeComment { get; set; }

    /// <summary>
    /// apply value for "resume_at" if this item is disabled
    /// </summary>
    public void ApplyNextItem(Func<string,bool> checkExistence)
    {
        //Allow this only when resuming
        if (IsCompleted && checkExistence.Invoke(NextItem) 
                        && !Engine.GetVariable("p_profile_resume_at", string.Empty)
                            .Equals("[End Workflow]"))
            Engine.SetVariable("p_profile_resume_at", NextItem);
        // A disabled item that has a predecessor passes the resume point on to its NextItem, so
        // the resume does not stop on an item that never runs. "[End Workflow]" is never
        // overwritten by either branch.
        if (!IsEnabled && !string.IsNullOrEmpty(PreviousItem) && checkExistence.Invoke(NextItem) 
                       && !Engine.GetVariable("p_profile_resume_at", string.Empty)
                           .Equals("[End Workflow]"))
            Engine.SetVariable("p_profile_resume_at", NextItem);
    }

    /// <inheritdoc />
    public virtual void ResetCompletion()
    {
        // IsAborted and IsSkipped are left as they are.
        IsCompleted = false;
        IsExecutedAtLeastOnceWhenInLoop = false;
        Completions = 0;
    }

    /// <summary>
    /// reset the loop status on the item and any descendants
    /// </summary>
    internal void ResetLoopCompletionStatus()
    {
        // Completions and IsCompleted are kept. Only the loop flag is cleared, on this item and
        // recursively on its WorkflowItem children.
        IsExecutedAtLeastOnceWhenInLoop = false;

        if(this is WorkflowCompositeItem composite)
            foreach (var child in composite.Children.OfType<WorkflowItem>())
                child.ResetLoopCompletionStatus();
    }

    /// <summary>
    /// increment the item completion counter
    /// </summary>
    internal void IncrementCompletions()
    {
        // Interlocked keeps concurrent increments from being lost. The value reported below is
        // re-read afterwards and may include increments made by other threads.
        Interlocked.Increment(ref _completions);

        // For example, Guid "g1" after a third completion gives "#DEBUG#g1#LoopCompletions#3".
        if (Engine.GetVariable("r_editor_debug", false))
            Engine.ReportProgressStep(this, -1, -1, "#DEBUG#" + Guid + "#LoopCompletions#" + Completions);
    }

    /// <summary>
    /// check if can execute
    /// </summary>
    protected bool CheckPreconditions(IParameters modParams = null)
    {
        //check whether execution of this item was aborted due to preceding error
        if (Engine.IsAborted)
            return false;

        // This is read before CheckResumeStatus, which clears the variable when this item is the
        // resume point. The later checks therefore still see the old value, and the "[*]"
        // suspension is skipped for the item being resumed at.
        var resumeAt = Engine.GetVariable("p_profile_resume_at", string.Empty);
        var mode = Engine.GetVariable<string>("r_execution_mode");

        //check resume at status, if defined
        if (!CheckResumeStatus()) return false;

        //check whether previous item executed successfully
        if (string.IsNullOrEmpty(PreviousItem) || string.IsNullOrEmpty(resumeAt) || mode.Equals("running"))
        {
            // The predecessor is checked only when no resume is pending or the engine is already
            // "running". While the engine is still moving towards a resume point, predecessors are
            // not required to have completed.
            if (!string.IsNullOrEmpty(PreviousItem))
            {
                var prevItem = Engine.LoadedProfile.GetItem(PreviousItem);
                // A missing or disabled predecessor never blocks. Only an enabled one that has not
                // completed does.
                if (prevItem != null && !prevItem.IsCompleted && prevItem.IsEnabled) return false;
            }
        }
        // Items that are not composites, and composites whose DependsOn is null, have no
        // dependencies to wait for.
        if (this is not IWorkflowCompositeItem { DependsOn: {} dependsOn } composite) 
            return true;

        //if multiple dependents are specified, wait here in a loop until all of the dependents are executed
        if (dependsOn.StartsWith("[*]"))
        {
            // Unless we are resuming at the level itself
            if (!Guid.Equals(resumeAt) || string.IsNullOrEmpty(resumeAt))
            {
                //if the item is declared as dependent on isolated item/s, save the variables and quit to avoid waiting for dependents that might never finish
                //note that var "r_is_configured_resumepoint" is left to false to avoid cleaning the variables space on resumption
                Engine.SetVariable("r_is_configured_resumepoint", false);

                //trigger saving of defined resume-at variables
                Engine.PersistVariables(Engine.Reporting.ReportFolder);

                //add a context note on the report indicating that the report results are incomplete
                Engine.Reporting.AddContext("__I18N_RPT_NOTE", Engine.Localization.Get("i18n_results_are_incomplete2"));
                // The snapshot is taken after the context note is added, so the saved report
                // carries the incomplete-results note.
                Engine.Reporting.SaveReportSnapshot(string.Empty, true, false, false);

                // For example, a DependsOn of "[*]a,b" and a Guid of "g1" give
                // "[*]a,b[resume_at]g1[text]i18n_execution_suspended". The "[text]" suffix is
                // added only when DependsOn does not already carry one.
                var progressMessageMain =
                    dependsOn + "[resume_at]" + Guid;

                if (progressMessageMain.IndexOf("[text]", StringComparison.Ordinal) < 0)
                    progressMessageMain += "[text]i18n_execution_suspended";


                Engine.ReportProgressMain(composite, Engine.ResolveVariables(progressMessageMain, false));

                // The method still returns true here. Suspension is signalled through
                // Engine.IsSuspended, not through the return value.
                Engine.IsSuspended = true;
                return true;
            }
        }

        //wait for dependents
        var dependents = dependsOn.Split(',');
        // ReSharper disable once ForCanBeConvertedToForeach
        for (var i = 0; i < dependents.Length; ++i)
        {
            var dependent = dependents[i];
            // Empty entries, as from "a,,b" or a trailing comma, are ignored.
            if (string.IsNullOrEmpty(dependent))
                continue;
            // ReSharper disable once HeapView.DelegateAllocation
            IWorkflowItem dependentItem = Engine.LoadedProfile.GetItem(dependent);

            // An id missing from the loaded profile ends the whole check with true, so later
            // entries are not waited for. Otherwise the thread blocks, polling every 100 ms with
            // no timeout, until the dependent completes or aborts.
            if(dependentItem is null)
                return true;
            while (!dependentItem.IsCompleted && !dependentItem.IsAborted) Thread.Sleep(100);
        }

        return true;
    }

    /// <summary>
    /// check if we are in resume mode and if yes, take engine back to the place we were in interuption
    /// Return false in case we did not reach the level of our resume level yet
    /// </summary>
    protected bool CheckResumeStatus()
    {
        var resumeAt = Engine.GetVariable("p_profile_resume_at", string.Empty);
        if (string.IsNullOrEmpty(resumeAt)) return true;
        // Composites return true only when the resume target lies inside them, so the engine can
        // descend to it. Leaf items before the target return false.
        switch (Guid.Equals(resumeAt))
        {
            case true:
                //reached resume point, mark the rest as running
                Engine.SetVariable("r_execution_mode", "running");
                // Clearing the value makes every later item pass CheckResumeStatus straight away.
                Engine.SetVariable("p_profile_resume_at", string.Empty);
                return true;
            //check if we are done.. if guid is not in a descendant path, then we already passed it
            case false when this is WorkflowAction or WorkflowActivity:
                return false;
            case false when this is WorkflowGroup g:
                return g.ContainsDescendant(resumeAt);
            case false when this is WorkflowCondition c:
                return c.ContainsDescendant(resumeAt);
            //we are only in a LOOP if the loop expression start with "[while]"
            case false when this is WorkflowLoop l:
            {
                // Only "[while]" loops are entered on resume. Other loops return false even when
                // they contain the target.
                if (l.LoopExpression.StartsWith("[while]"))
                    return l.ContainsDescendant(resumeAt);
                return false;
            }
        }

        // Item types not matched above are not held back by a pending resume.
        return true;
    }
}
