/*
 * Runs one workflow activity (a rule): it checks breakpoint, enablement and preconditions, then
 * executes its child items in order, either inline or on a worker thread from the engine's
 * ThreadManager. When the activity initializes a WorkflowLoop, each run also drives one pass of
 * that loop's body and reports the iteration back to the loop. After running, it can add report
 * hyperlinks from other listed activities to this one. SetDebugAction primes per-instance fields
 * that the next execution reads and then clears, so a debugger can run a single child action and
 * optionally stop there.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.Extensions;
using Microsoft.Extensions.Logging;
using IActivityResult = Zalvavia.Workflow.Engine.ExtensionContracts.v1.IActivityResult;

namespace Zalvavia.Workflow.Engine.Profiles;

public class WorkflowActivity(ILogger<WorkflowActivity> logger, IEngineContainer engine, bool isLoopContext)
    : WorkflowCompositeItem(logger, engine, isLoopContext), IWorkflowActivity
{
    #region Properties

    /// <summary>
    /// Ordered child items; InvokeRuleImplementations runs them in this list order.
    /// </summary>
    private readonly List<IWorkflowItem> _children = [];

    public override IEnumerable<IWorkflowItem> Children => _children;

    public int Severity { get; set; } = 0;

    public bool IsAccumulativeCounting { get; set; } = false;

    public List<string> References { get; } = [];
    /// <summary>
    /// Comma-separated list of item GUIDs read at the end of Execute; blank entries are ignored.
    /// </summary>
    public string OtherActivitiesAffected { get; set; } = string.Empty;
    public string ReportName { get; set; } = string.Empty;
    public string ReportTitle { get; set; } = string.Empty;
    public string ShortText { get; set; } = string.Empty;
    public string Help { get; set; } = string.Empty;
    /// <summary>
    /// When set and the parent (conditions excluded) is a WorkflowLoop, executing this activity
    /// also runs one pass of that loop's body.
    /// </summary>
    public bool IsLoopInit { get; set; }
    private readonly List<string> _reportColumns = [];
    public IEnumerable<string> ReportColumns => _reportColumns;
    public string ReportStyle { get; set; } = string.Empty;

    /// <summary>
    /// Set to true when a loop body pass requests exit; nothing in this class resets it.
    /// </summary>
    public bool IsLoopExit { get; set; }

    /// <summary>
    /// GUID of the child a debug run starts from; cleared as soon as that child is reached, so
    /// later children run normally.
    /// </summary>
    private string _debugRunSelectedActionId;
    /// <summary>
    /// When set, execution stops after the first child that runs, and the inline path skips the
    /// loop body; cleared after each execution.
    /// </summary>
    private bool _debugStopAfterAction;

    #endregion Properties

    #region Execution

    public override void Execute(ModParams modParams)
    {
        // A breakpoint suspends the engine, and the check below then returns, so the activity
        // itself does not run in this call.
        if (IsBreakPoint)
        {
            Engine.IsSuspended = true;
        }

        // A disabled activity only refreshes its resume state through CheckResumeStatus before
        // returning.
        if (!IsEnabled)
        {
            CheckResumeStatus();
        }

        if (!IsEnabled || Engine.IsSuspended)
        {
            return;
        }

        if (References.Contains("RESUME") && Parent != null)
        {
            return;
        }

        var loop = ParentExcludingConditions as WorkflowLoop;

        // Runs on a thread only when this activity and its parent (conditions excluded) both ask
        // for parallel execution, multithreading is on, and the parent is not a loop unless this
        // is the loop's init activity; every other case runs inline on the caller's thread.
        if (ExecuteInParallel && Engine.ThreadManager.IsMultithreadingEnabled
            && ParentExcludingConditions is { ExecuteInParallel: true }
            && (loop == null || IsLoopInit))
        {
            Engine.ThreadManager.StartThread(ExecuteOnThread, modParams);
        }
        else
        {
            InvokeRuleImplementations(modParams);

            // Drives one loop iteration: the body runs with an exit flag that becomes IsLoopExit,
            // then the loop's completion count is raised and the loop is told this init pass
            // finished. A pending debug stop skips the body.
            if (IsLoopInit && loop != null && !_debugStopAfterAction)
            {
                var exitLoop = false;
                loop.ExecuteLoopBody(modParams, ref exitLoop);
                if (exitLoop)
                {
                    IsLoopExit = true;
                }
                loop.IncrementCompletions();
                loop.NotifyAboutLoopInitIterationCompleted();
            }
            // Clearing here makes a debug stop apply to one execution only.
            _debugStopAfterAction = false;
        }

        // On the threaded path this is set right after the thread is started, not when it
        // finishes.
        if (IsLoopContext)
        {
            IsExecutedAtLeastOnceWhenInLoop = true;
        }

        if (string.IsNullOrEmpty(OtherActivitiesAffected))
        {
            return;
        }
        // Only the emptiness check trims; each entry is passed to GetItem exactly as split, e.g.
        // "a, b" looks up "a" and " b".
        var affectedGuids = OtherActivitiesAffected.Split(',');
        foreach (var affectedRuleGuid in affectedGuids)
        {
            if (string.IsNullOrEmpty(affectedRuleGuid.Trim()))
            {
                continue;
            }
            IActivityResult matchResult;
            try
            {
                matchResult = Engine.Reporting.GetActivityResult(Guid);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Rule {Name}: Error setting result for affected rule:{affectedRuleGuid}", Name, affectedRuleGuid);
                continue;
            }
            // Only a result with at least one finding links the affected rules back here.
            if (matchResult.FindingsCounter <= 0)
            {
                continue;
            }
            try
            {
                // Items that are missing or are not activities are skipped without logging.
                if (Engine.LoadedProfile.GetItem(affectedRuleGuid) is not IWorkflowActivity affectedRule)
                {
                    continue;
                }
                // The link target is this activity's anchor in the HTML report: the report file
                // name followed by "#" and this GUID.
                Engine.Reporting.AddHyperLink(affectedRule, Engine.Localization.AddWrapper("i18n_rule_triggered_affected_rules"), Engine.Reporting.HtmlReportFileName + "#" + Guid, Engine.Localization.AddWrapper(Name), "", false);
            }
            catch (Exception ex)
            {
                Logger.LogError(ex, "Error adding hyperlink to affected rule(s) {Name}", Name);
            }
        }
    }

    /// <summary>
    /// Runs the children once and tracks IsSkipped and IsCompleted. Failing preconditions leave the
    /// activity skipped without marking the report; otherwise the report entry is marked completed
    /// even when the loop ended early on abort, exit point or debug stop.
    /// </summary>
    private void InvokeRuleImplementations(ModParams modParams)
    {
        // Published before anything else so progress reporting knows which activity is running.
        Engine.SetVariable("r_progress_current_activity_guid", Guid);
        IsCompleted = false;
        IsSkipped = false;
        if (!CheckPreconditions(modParams))
        {
            IsSkipped = true;
            return;
        }

        // Taken after preconditions pass but before any child runs, so a snapshot holds the state
        // at the start of this activity.
        CreateResumePointIfRequested();

        var impCounter = 0;
        foreach (var child in _children)
        {
            if (Engine.IsAborted)
            {
                break;
            }
            // if we're debugging only run the selected action
            if (!string.IsNullOrEmpty(_debugRunSelectedActionId))
            {
                if (child.Guid != _debugRunSelectedActionId)
                {
                    continue;
                }
                // Clearing the id lets every child after the selected one run as well, unless a
                // debug stop breaks out first.
                _debugRunSelectedActionId = string.Empty;
            }

            // The index counts executed children only: in a debug run the selected child gets 0
            // even when earlier siblings exist.
            modParams["r_implementationindex"] = impCounter;
            child.Execute(modParams);
            // ContainsChild is passed so the child's jump target can be tested against this
            // activity's children.
            child.ApplyNextItem(ContainsChild);
            impCounter++;

            if (_debugStopAfterAction)
            {
                break;
            }
            // A disabled exit point does not end the run.
            if (child is { IsEnabled: true, IsExitPoint: true })
            {
                break;
            }
        }

        Engine.Reporting.MarkAsCompleted(Guid);

        if (!IsLoopContext || (IsLoopContext && modParams.IsEmpty) || 
            modParams.ContainsKey("always_mark_loop_items_as_complete") && modParams["always_mark_loop_items_as_complete"]?.ToString().ToBool() == true)
        {
            Logger.LogInformation(" %%% Completed rule:{Name}", Name);
        }

        IsCompleted = true;
    }

    /// <summary>
    /// Yields every item below item in post-order: a composite child's descendants come before the
    /// child itself; a null item yields nothing.
    /// </summary>
    private static IEnumerable<IWorkflowItem> EnumerateDescendants(IWorkflowCompositeItem item)
    {
        foreach (var child in item?.Children ?? [])
        {
            if (child is IWorkflowCompositeItem c)
            {
                foreach (var descendant in EnumerateDescendants(c))
                {
                    yield return descendant;
                }
            }
            yield return child;
        }
    }

    /// <summary>
    /// Thread entry started by Execute. The extensions of every action anywhere under the parent,
    /// siblings included, are set up for this thread and torn down in the finally block. The query
    /// is lazy, so each call that enumerates it walks the tree again, and Cast throws if a non-null
    /// Implementation is not an IWorkflowExtensionAction.
    /// </summary>
    private void ExecuteOnThread(object parameter)
    {
        var extensions = EnumerateDescendants(Parent)
            .OfType<IWorkflowAction>()
            .Select(action => action.Implementation)
            .Where(action => action != null)
            .Cast<IWorkflowExtensionAction>()
            .Select(action => action.Extension)
            .Distinct();

        Engine.InitializeThread(extensions, parameter);

        try
        {
            // parameter is the object handed to StartThread by Execute.
            var modParams = parameter as ModParams;

            var loop = ParentExcludingConditions as WorkflowLoop;
            try
            {
                InvokeRuleImplementations(modParams);
                _debugStopAfterAction = false;

                // As on the inline path, an exit request from the loop body sets IsLoopExit.
                if (loop != null && IsLoopInit)
                {
                    var exitLoop = false;
                    loop.ExecuteLoopBody(modParams, ref exitLoop);
                    if (exitLoop)
                    {
                        IsLoopExit = true;
                    }
                    loop.IncrementCompletions();
                    // A progress step marked "<" is reported for each loop pass unless INIT_ABORT
                    // is present in the parameters.
                    if (!modParams.ContainsKey("INIT_ABORT"))
                    {
                        Engine.ReportProgressStep(this, -1, -1, "<");
                    }
                    loop.NotifyAboutLoopInitIterationCompleted();
                }
            }
            catch (Exception exception)
            {
                // IsAborted lets a waiting WorkflowGroup stop counting this activity as pending.
                IsAborted = true;
                Logger.LogError(exception, "Exception while executing '{activity}' multithreaded.", this);
                // The loop is notified even on failure, so a failed init pass still reports its
                // end to the loop.
                if (loop != null && IsLoopInit)
                {
                    // Errors from any activity are logged and set IsAborted.
                    loop.NotifyAboutLoopInitIterationCompleted();
                }
            }
        }
        finally
        {
            Engine.FinalizeThread(extensions, parameter);
        }
    }

    #endregion Execution

    public void AddChild(IWorkflowItem child) => _children.Add(child);

    public void AddReportColumns(IEnumerable<string> columns) => _reportColumns.AddRange(columns);

    public override void RemoveChild(IWorkflowItem item) => _children.Remove(item);

    public override void ReplaceChild(IWorkflowItem oldItem, IWorkflowItem newItem)
    {
        var indexOf = _children.IndexOf(oldItem);
        // oldItem must be a current child: IndexOf returns -1 otherwise, and the list indexer
        // throws ArgumentOutOfRangeException.
        _children[indexOf] = newItem;
    }

    public IWorkflowAction GetActionByActionIndex(int actionIndex) => GetActionByActionIndex(actionIndex, this);

    /// <summary>
    /// Depth-first search in child order returning the first action whose Index matches, or null.
    /// Actions themselves are never searched into; other composites, including nested activities
    /// and conditions, are.
    /// </summary>
    private IWorkflowAction GetActionByActionIndex(int actionIndex, IWorkflowCompositeItem compositeItem)
    {
        foreach (var child in compositeItem.Children)
        {
            if (child is IWorkflowAction action)
            {
                if(action.Index != actionIndex)
                {
                    continue;
                }
                return action;
            }

            if (child is not IWorkflowCompositeItem childComposite)
            {
                continue;
            }

            var descendant = GetActionByActionIndex(actionIndex, childComposite);
            if (descendant != null)
            {
                return descendant;
            }
        }

        return null;
    }

    /// <summary>
    /// Primes a debug run: the next InvokeRuleImplementations skips children until internalId, and
    /// with stopHere it stops after that child and the inline path skips the loop body.
    /// </summary>
    public void SetDebugAction(string internalId, bool stopHere = true)
    {
        _debugRunSelectedActionId = internalId;
        _debugStopAfterAction = stopHere;
    }

    public override string ToString() => $"{nameof(WorkflowActivity)} '{Name}' (GUID: '{Guid}')";
}
