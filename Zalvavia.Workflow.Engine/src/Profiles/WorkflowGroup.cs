/*
 * Runs a sequence of composite children such as activities and other groups, reporting progress
 * for each child and honoring breakpoints, preconditions, resume points and exit points. Children
 * are started in order on the calling thread; activities under a parallel group may hand their
 * work to threads, so when ExecuteInParallel and multithreading are on, the group then polls until
 * every child is aborted, completed or skipped. Completion is recorded in the report, or, inside a
 * loop, only as IsExecutedAtLeastOnceWhenInLoop unless the parameters ask for full marking.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Zalvavia.Workflow.Common;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Engine.Profiles;

public class WorkflowGroup(ILogger<WorkflowGroup> logger, IEngineContainer engine, IEnumerable<IWorkflowCompositeItem> children, bool isLoopContext) : WorkflowCompositeItem(logger, engine, isLoopContext)
{
    /// <summary>
    /// Copied from the constructor argument, so later changes to that sequence do not affect the
    /// group.
    /// </summary>
    private readonly List<IWorkflowCompositeItem> _children = [.. children];

    public override IEnumerable<IWorkflowCompositeItem> Children => _children;

    #region Execution

    public override void Execute(ModParams modParams)
    {
        // Cleared first, so an early return leaves the group not completed, including when it has
        // no children.
        IsCompleted = false;
        if (IsBreakPoint)
        {
            Engine.IsSuspended = true;
        }

        if (!IsEnabled)
        {
            CheckResumeStatus();
        }

        if (!IsEnabled || Engine.IsSuspended || !_children.Any())
        {
            return;
        }

        IsAborted = false;
        IsSkipped = false;
        if(!CheckPreconditions(modParams))
        {
            // Marks the group and its whole subtree as skipped, which the parallel wait treats as
            // finished.
            SetSkippedStatus(this);
            return;
        }

        CreateResumePointIfRequested();

        Engine.ReportProgressMain(this, string.Empty);
        
        Engine.SetVariable("r_progress_current_group_guid", Guid);
        var childrenExecuted = 0;
        var exitLoop = false;
        foreach (var child in Children)
        {
            // After an engine abort the remaining children are only flagged aborted, so the wait
            // below does not block on them.
            if (Engine.IsAborted)
            {
                child.IsAborted = true;
                continue;
            }

            // Reset before running so the wait below sees this run's state rather than a previous
            // one.
            child.IsCompleted = false;
            child.IsAborted = false;
            // After a completed exit point, every later child and its subtree is marked skipped
            // instead of run.
            if (exitLoop)
            {
                child.IsSkipped = true;
                SetSkippedStatus(child);
                continue;
            }

            // Outside a loop the step carries the executed count and the total, e.g. the second of
            // three children reports 1 of 3; inside a loop -1 replaces both.
            if (ParentExcludingConditions is not WorkflowLoop)
            {
                Engine.ReportProgressStep(child, childrenExecuted, _children.Count, " >>");
            }
            else
            {
                Engine.ReportProgressStep(child, -1, -1, " >>");
            }
            child.Execute(modParams);
            
            childrenExecuted++;

            // Only when this group's parent (conditions excluded) runs in parallel is a second
            // step sent after each child, plus a #DEBUG# step when r_editor_debug is set.
            if ((ParentExcludingConditions?.ExecuteInParallel).GetValueOrDefault())
            {
                if (ParentExcludingConditions is not WorkflowLoop)
                {
                    Engine.ReportProgressStep(child, childrenExecuted, _children.Count, "");

                    if (Engine.GetVariable<bool>("r_editor_debug", false))
                    {
                        Engine.ReportProgressStep(child, childrenExecuted, _children.Count, $"#DEBUG#{Guid}");
                    }
                }
                else
                {
                    // we are in a loop with multiple threads so add empty message to not confuse server otherwise progress goes over 100%
                    Engine.ReportProgressStep(child, -1, -1, "");
                    if (Engine.GetVariable<bool>("r_editor_debug", false))
                    {
                        Engine.ReportProgressStep(child, -1, -1, $"#DEBUG#{Guid}");
                    }
                }
            }

            // Clearing NextItem before ApplyNextItem keeps an exiting child from also passing on a
            // jump target.
            if (child is { IsExitPoint: true, IsCompleted: true })
            {
                exitLoop = true;
                child.NextItem = string.Empty;
            }

            child.ApplyNextItem(ContainsChild);
        }

        // Polls every 50 ms; a child stays pending until it is aborted, completed or skipped,
        // flags that threaded activities set when they finish or fail.
        if (ExecuteInParallel && Engine.ThreadManager.IsMultithreadingEnabled)
        {
            var pending = true;
            while (pending)
            {
                pending = false;
                foreach (var child in _children)
                {
                    if (child != null && !child.IsAborted && !child.IsCompleted && !child.IsSkipped)
                    {
                        if (Logger.IsEnabled(LogLevel.Trace))
                        {
                            Logger.LogTrace("Waiting for '{child}'.", child);
                        }
                        pending = true;
                    }
                }
                
                if (pending)
                {
                    Thread.Sleep(50);
                }
            }
        }

        IsCompleted = true;
        IncrementCompletions();

        if (!IsLoopContext || (modParams.ContainsKey("always_mark_loop_items_as_complete") && modParams["always_mark_loop_items_as_complete"].ToString().ToBool()))
        {
            Engine.Reporting.MarkAsCompleted(Guid);
            Logger.LogInformation(" %%% Completed group:{Name}", Name);
        }
        else
        {
            IsExecutedAtLeastOnceWhenInLoop = true;
        }

        if (ProgressAnchor >= 0)
        {
            // Raises the completed-anchor counter through an update function, with 0 as the
            // default value.
            Engine.ReplaceVariable<int>("p_progress_anchors_completed", value => value + 1, 0);
        }

        // A failure in the debug progress report is logged at trace level and does not fail the
        // group.
        try
        {
            if(Engine.GetVariable<bool>("r_editor_debug", false))
            {
                Engine.ReportProgressStep(this, -1, -1, $"#DEBUG#{Guid}");
            }
        }
        catch (System.Exception ex)
        {
            Logger.LogTrace(ex, "Unable to report progress for debug.");
        }
    }

    #endregion Execution

    /// <summary>
    /// Only composite items can be children; any other item is ignored.
    /// </summary>
    public override void RemoveChild(IWorkflowItem item)
    {
        if (item is IWorkflowCompositeItem child)
        {
            _children.Remove(child);
        }
    }

    /// <summary>
    /// Does nothing unless both items are composites; an oldItem that is not a child makes IndexOf
    /// return -1 and the indexer throw ArgumentOutOfRangeException.
    /// </summary>
    public override void ReplaceChild(IWorkflowItem oldItem, IWorkflowItem newItem)
    {
        if (oldItem is not IWorkflowCompositeItem oldChild || newItem is not IWorkflowCompositeItem newChild)
        {
            return;
        }
        var index = _children.IndexOf(oldChild);
        _children[index] = newChild;
    }

    public override string ToString() => $"{nameof(WorkflowGroup)} '{Name}' (GUID: '{Guid}')";
}
