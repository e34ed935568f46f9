/*
 * Runs a workflow loop. The text after '=' in LoopExpression is either a [while] condition or is
 * resolved into a sequence of items: comma lists, regex matches, XML nodes or their texts, file or
 * folder paths in several orders, or the lines of a text file. For each iteration the first child,
 * LoopInit, is executed with a DeepClone of the parameters that carries the loop value, the index
 * and the loop init id. ExecuteLoopBody runs the other children for one iteration, using
 * LoopItemText, LoopParam and EnumerationItemsTotal as set by Execute and the enumeration. Execute
 * waits until NotifyAboutLoopInitIterationCompleted has been called once per iteration, and a
 * timer meanwhile re-reports progress for the activities ExecuteLoopBody has registered as
 * running.
 */
using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Zalvavia.Workflow.Backbones;
using Zalvavia.Workflow.Common;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Engine.Profiles;

/// <summary>
/// Composite workflow item whose first child is the per-iteration entry activity. The remaining
/// children are run by ExecuteLoopBody.
/// </summary>
public class WorkflowLoop : WorkflowCompositeItem
{
    public new string InitActivity { get; set; } = string.Empty;
    /// <summary>
    /// Expected in the form "param=expression", for example "file=[enum]a,b". Execute splits it at
    /// the first '=', and it must contain one, or indexing the split result throws.
    /// </summary>
    public string LoopExpression { get; set; } = string.Empty;

    /// <summary>
    /// Display text of the current iteration. It is shown in progress reports and used as the note
    /// for timer-driven progress entries.
    /// </summary>
    private string LoopItemText { get; set; } = string.Empty;
    /// <summary>
    /// Lower-cased parameter name from LoopExpression. ExecuteLoopBody uses it to read the current
    /// loop value back out of its parameters.
    /// </summary>
    private string LoopParam { get; set; } = string.Empty;
    /// <summary>
    /// Set by GetLoopEnumeration to the prefix it matched. GetLoopItemText switches on it to decide
    /// how an item is displayed.
    /// </summary>
    private string LoopItemType { get; set; } = string.Empty;
    
    /// <summary>
    /// Number of LoopInit iterations reported finished. It is reset to 0 before each run, is only
    /// changed through Interlocked, and is compared against the iteration count.
    /// </summary>
    private int _loopInitCompletionCounter;

    /// <summary>
    /// Fixed at construction from the first child. Removing or replacing children later does not
    /// change it.
    /// </summary>
    private IWorkflowActivity LoopInit { get; }

    public override IEnumerable<IWorkflowItem> Children
    {
        get => _children;
    }

    /// <summary>
    /// Backing list for Children. The order matters, because the first entry is LoopInit and
    /// ExecuteLoopBody visits the children in this order.
    /// </summary>
    private readonly List<IWorkflowItem> _children = new();

    public WorkflowLoop(
        ILogger<WorkflowLoop> logger,
        IEngineContainer engine,
        IEnumerable<IWorkflowItem> children,
        bool isLoopContext) : base(logger, engine, isLoopContext)
    {
        // Children are copied in before LoopInit is taken from the first one. First() throws on an
        // empty sequence, and a first child that is not an IWorkflowActivity raises the
        // ArgumentException.
        _children.AddRange(children);
        LoopInit = _children.First() as IWorkflowActivity ?? throw new ArgumentException("The first child of a loop must be an activity.");
    }

    /// <summary>
    /// Runs the whole loop. It checks the enablement and suspension guards, evaluates
    /// preconditions, drives one LoopInit execution per iteration, waits for all iterations to
    /// report completion, then marks the loop completed and reports it. Failures while producing
    /// items or iterating mark the loop as skipped instead.
    /// </summary>
    public override void Execute(ModParams modParams)
    {
        if (IsBreakPoint)
        {
            // Suspending here makes the guard below return at once, so a loop with a breakpoint
            // does not start iterating.
            Engine.IsSuspended = true;
        }

        if (!IsEnabled)
        {
            // IsEnabled is tested again right after this call, so any change this makes to it
            // decides whether the loop runs.
            CheckResumeStatus();
        }

        if (IsEnabled == false
            || Engine.IsSuspended || Children.Any() == false || LoopInit.IsEnabled == false)
        {
            return;
        }

        // Per-run state is reset, because the same instance can be executed again, for example
        // inside an outer loop.
        IsSkipped = false;
        Completions = 0;

        _progressInfoItems.Clear();
        // The progress timer first fires after 3 seconds and then every 2 seconds. The finally
        // block disposes it on every exit path from here on.
        _progressTimer = new Timer(ProgressTimerCallback, null, 3000, 2000);

        try
        {
            ResetLoopCompletionStatus();

            if (!CheckPreconditions(modParams))
            {
                // When preconditions fail, the loop is marked skipped and no iteration runs. The
                // finally block still disposes the timer.
                SetSkippedStatus(this);
                return;
            }

            CreateResumePointIfRequested();
            
            // Splitting into at most two parts keeps any later '=' inside the expression. For
            // "x=[match]a=b[string]a=b", loopParam is "x" and the expression is
            // "[match]a=b[string]a=b".
            var expressionComponents = LoopExpression.Split('=', 2);
            string loopParam = expressionComponents[0].ToLower();
            string loopExpression = expressionComponents[1];

            // Counts iterations started. After the loop, it is the target that
            // _loopInitCompletionCounter must reach.
            _loopInitCompletionCounter = 0;
            int idx = 0;

            try
            {
                if (loopExpression.StartsWith(LoopExpressionWhile))
                {
                    // Everything after "[while]" is the condition passed to
                    // Engine.EvaluateCondition on each pass.
                    string loopCondition = loopExpression.Substring(LoopExpressionWhile.Length);
                    while (true)
                    {
                        // "[End Workflow]" in p_profile_resume_at ends the loop at the start of an
                        // iteration. The normal completion path below then runs.
                        if (Engine.GetVariable("p_profile_resume_at", string.Empty) == "[End Workflow]")
                        {
                            break;
                        }

                        bool loopActive = true;
                        // While resuming (resume_at set and execution mode not "running"), the
                        // condition is not evaluated and loopActive stays true. The iteration
                        // therefore runs so that resumption can reach its target item.
                        string resumeAtItem = Engine.GetVariable("p_profile_resume_at", string.Empty);
                        string executionMode = Engine.GetVariable<string>("r_execution_mode");
                        if (string.IsNullOrEmpty(resumeAtItem) || executionMode.Equals("running"))
                        {
                            loopActive = Engine.EvaluateCondition(loopCondition);
                        }
                        
                        if(!loopActive || Engine.IsSuspended)
                        {
                            // No more items to process.
                            break;
                        }

                        // There is an item that we can execute.
                        LoopItemText = $" Iteration {idx}";  // We can't know how many iterations the [while] condition will lead to.
                        // The loop value is stored under the lower-cased parameter name on the
                        // clone. In a while loop it is always an empty string.
                        LoopParam = loopParam;
                        // Iteration-specific keys are set on the DeepClone result rather than on
                        // modParams.
                        var clonedModParams = modParams.DeepClone();
                        clonedModParams[loopParam] = string.Empty;
                        // "#index" is zero-based. "loopinitid" identifies the entry activity to
                        // whatever code reads these parameters.
                        clonedModParams["#index"] = idx;
                        clonedModParams["loopinitid"] = LoopInit.Id;
                        bool doExitLoop;
                        try
                        {
                            // An exit is taken only when LoopInit was not skipped. For example, an
                            // exit point that was skipped lets the loop continue. IsLoopExit is
                            // cleared afterwards so the flag does not carry into the next
                            // iteration.
                            LoopInit.Execute(clonedModParams);
                            doExitLoop = (LoopInit.IsExitPoint || LoopInit.IsLoopExit) && !LoopInit.IsSkipped;
                            LoopInit.IsLoopExit = false;
                        }
                        catch (Exception exception)
                        {
                            Logger.LogError(exception, "Error executing loop init for: {LoopItemText}", LoopItemText);
                            // An exception from LoopInit is logged and ends the loop through the
                            // exit path, not through the outer catch.
                            doExitLoop = true;
                        }

                        try
                        {
                            // The iteration is counted before the exit check, so an exiting
                            // iteration is included in idx.
                            idx++;
                        }
                        catch
                        {
                            idx = 0;
                        }

                        if (doExitLoop)
                        {
                            // The exit path marks the loop completed and returns directly. It does
                            // not wait for the completion counter and does not set
                            // LoopInit.IsCompleted.
                            IsCompleted = true;

                            if (!IsLoopContext)
                            {
                                // Reporting marks the loop and its executed children complete only
                                // when this loop is not itself inside a loop. Otherwise it only
                                // records that it ran.
                                SetReportCompletionStatus(this);
                                Logger.LogInformation(" %%% Completed loop:{Name}", Name);
                            }
                            else
                            {
                                IsExecutedAtLeastOnceWhenInLoop = true;
                            }

                            // Adds one to the shared completed-anchors count. The engine starts
                            // the count at 0 when the variable is absent.
                            Engine.ReplaceVariable<int>("p_progress_anchors_completed", oldCount => ++oldCount, 0);
                            return;
                        }
                    }
                }
                else
                {
                    // GetLoopEnumeration is an iterator. Variable resolution and file or XML
                    // loading happen when this foreach first asks for an item, so their exceptions
                    // reach the catch below.
                    foreach (object loopItem in GetLoopEnumeration(loopExpression))
                    {
                        if (Engine.GetVariable("p_profile_resume_at", string.Empty) == "[End Workflow]")
                        {
                            break;
                        }

                        var clonedModParams = modParams.DeepClone();
                        // The actual item (string path, regex match text, XmlNode or line) becomes
                        // the loop value on the clone.
                        clonedModParams[loopParam] = loopItem;
                        clonedModParams["#index"] = idx;
                        clonedModParams["loopinitid"] = LoopInit.Id;
                        // Computed after the enumeration has started, so LoopItemType already
                        // reflects the matched prefix.
                        LoopItemText = GetLoopItemText(loopItem);
                        LoopParam = loopParam;
                        
                        bool doExitLoop;
                        try
                        {
                            LoopInit.Execute(clonedModParams);
                            // Uses the same exit rule as the while branch. An exit that was not
                            // skipped, or a failed LoopInit, ends the loop early.
                            doExitLoop = (LoopInit.IsExitPoint || LoopInit.IsLoopExit) && !LoopInit.IsSkipped;
                            LoopInit.IsLoopExit = false;
                        }
                        catch (Exception exception)
                        {
                            Logger.LogError(exception, "Error executing loop init for: {LoopItemText}", LoopItemText);
                            doExitLoop = true;
                        }

                        try
                        {
                            // idx counts items actually handed to LoopInit. This includes the one
                            // that triggered an exit.
                            idx++;
                        }
                        catch
                        {
                            idx = 0;
                        }

                        if (doExitLoop)
                        {
                            // The early-exit path mirrors the while branch. It completes, reports,
                            // bumps the anchor count and returns without waiting.
                            IsCompleted = true;

                            if (!IsLoopContext)
                            {
                                SetReportCompletionStatus(this);
                                Logger.LogInformation(" %%% Completed loop:{Name}", Name);
                            }
                            else
                            {
                                IsExecutedAtLeastOnceWhenInLoop = true;
                            }

                            Engine.ReplaceVariable<int>("p_progress_anchors_completed", oldCount => ++oldCount, 0);
                            return;
                        }
                    }
                }

                // No more items to process.
                LoopInit.IsCompleted = true;
            }
            catch (Exception exception)
            {
                // Any exception while producing items or iterating (such as a missing file, a
                // malformed [match] expression or a condition error) is logged, and the loop is
                // marked skipped instead of completed.
                Logger.LogError(exception, "Error compiling loop enumeration items");
                SetSkippedStatus(this);
                return;
            }

            // Wait for completion counter in case any of the LoopInit items were called in parallel.
            while (_loopInitCompletionCounter < idx && !Engine.IsSuspended)
            {
                // Polls every 100 ms until one completion notification per started iteration has
                // arrived. For 3 items, idx is 3, and the loop waits for three calls to
                // NotifyAboutLoopInitIterationCompleted. Suspension ends the wait early.
                Thread.Sleep(100);
            }

            IsCompleted = true;

            // Completion is reported when the loop is top-level, or when the parameter
            // always_mark_loop_items_as_complete converts to true through ToBool. Otherwise only
            // IsExecutedAtLeastOnceWhenInLoop is set, so an enclosing loop can report it later.
            if (!IsLoopContext || (modParams.ContainsKey("always_mark_loop_items_as_complete") && modParams["always_mark_loop_items_as_complete"].ToString().ToBool()))
            {
                SetReportCompletionStatus(this);
                Logger.LogInformation(" %%% Completed loop:{Name}", Name);
            }
            else
            {
                IsExecutedAtLeastOnceWhenInLoop = true;
            }

            Engine.ReplaceVariable<int>("p_progress_anchors_completed",
                oldCount => { return ++oldCount; }, 0);

            try
            {
                // In editor debug mode, a progress step with -1 values and "#DEBUG#" plus the Guid
                // is sent. A failure here is only traced and does not affect the completed loop.
                if (Engine.GetVariable<bool>("r_editor_debug", false))
                {
                    Engine.ReportProgressStep(this, -1.0, -1.0,
                        "#DEBUG#" + Guid);
                }
            }
            catch (Exception exception)
            {
                Logger.LogTrace(exception, "Unable to report progress for debug.");
            }
        }
        finally
        {
            // Runs on every return path, including skipped and early-exit runs, so no timer
            // callbacks outlive the run.
            _progressTimer?.Dispose();
        }
    }

    /// <summary>
    /// Runs the children for one iteration with that iteration's parameters. It stops when the
    /// engine aborts or isExitPoint becomes true. The flag is passed by ref so an exit found here
    /// is visible to the caller. The loop is only marked completed when all children were visited.
    /// </summary>
    public void ExecuteLoopBody(ModParams modParams, ref bool isExitPoint)
    {
        CheckPreconditions(modParams);

        double progressIncr = 0;

        // When "INIT_ABORT" is present, no child runs. Only a progress step for the loop itself is
        // reported, with " >>> " and the item text.
        if (!modParams.ContainsKey("INIT_ABORT"))
        {
            if (!ExecuteInParallel)
            {
                // Sequential runs show the current item text. Parallel runs show none, because
                // LoopItemText is a single field shared by all iterations.
                Engine.ReportProgressMain(this, LoopItemText);
            }
            else
            {
                Engine.ReportProgressMain(this, "");
            }

            foreach (var item in Children)
            {
                // Both checks happen before each child. An abort or an earlier exit point leaves
                // the remaining children unexecuted and IsCompleted unchanged.
                if (Engine.IsAborted)
                {
                    return;
                }
                
                if (isExitPoint)
                {
                    return;
                }

                if (ExecuteInParallel)
                {
                    // Progress is measured in child executions. With 4 children, 10 items and
                    // Completions at 3, the step reports 12 of 40.
                    Engine.ReportProgressStep(item, Completions * _children.Count,
                        EnumerationItemsTotal * _children.Count, "");
                }
                else
                {
                    Engine.ReportProgressStep(item, Completions * _children.Count + progressIncr,
                        EnumerationItemsTotal * _children.Count, "");
                }

                if (item is IWorkflowActivity activity)
                {
                    if (activity.IsLoopInit)
                    {
                        // The entry activity is skipped here, because Execute already runs it once
                        // per iteration.
                        continue;
                    }

                    System.Guid guid = System.Guid.NewGuid();
                    // The activity is registered for the progress timer under a fresh Guid, with
                    // the loop value's display text as the note. It is removed once Execute
                    // returns.
                    _progressInfoItems[guid] = new ProgressInfo(item, GetLoopItemText(modParams[LoopParam]));
                    activity.Execute(modParams);
                    _progressInfoItems.Remove(guid, out _);
                }
                else
                {
                    item.Execute(modParams);
                }

                // Only a completed exit point stops the loop. The next pass of this foreach sees
                // the flag and returns.
                if (item is { IsExitPoint: true, IsCompleted: true })
                {
                    isExitPoint = true;
                }

                // After a completed child, the resume target moves to its NextItem when that is a
                // direct child or "[End Workflow]". A target already set to "[End Workflow]" is
                // never overwritten.
                if (ItemExists(item.NextItem) && item.IsCompleted &&
                    Engine.GetVariable("p_profile_resume_at", string.Empty) != "[End Workflow]")
                {
                    Engine.SetVariable("p_profile_resume_at", item.NextItem);
                }

                if (!item.IsEnabled && ItemExists(item.NextItem) &&
                    !string.IsNullOrEmpty(item.PreviousItem)
                    && Engine.GetVariable("p_profile_resume_at", string.Empty) != "[End Workflow]")
                { 
                    // A disabled child that has a predecessor also forwards the resume target to
                    // its NextItem, so resumption passes over it.
                    Engine.SetVariable("p_profile_resume_at", item.NextItem);
                }
            }
        }
        else
        {
            if (ExecuteInParallel)
            {
                Engine.ReportProgressStep(this, Completions * _children.Count,
                    EnumerationItemsTotal * _children.Count,
                    " >>> " + LoopItemText);
            }
            else
            {
                Engine.ReportProgressStep(this, Completions * _children.Count + progressIncr,
                    EnumerationItemsTotal * _children.Count,
                    " >>> " + LoopItemText);
            }
        }

        // Reached both when all children were visited and in the INIT_ABORT case.
        IsCompleted = true;
    }

    /// <summary>
    /// Tells whether a NextItem reference can be followed inside this loop. Null or empty gives
    /// false, "[End Workflow]" gives true, and otherwise the Guid must match a direct child. Nested
    /// descendants are not searched.
    /// </summary>
    private bool ItemExists(string guid)
    {
        if (string.IsNullOrEmpty(guid))
        {
            return false;
        }

        if (guid == "[End Workflow]")
        {
            return true;
        }

        return Children.Any(item => item.Guid == guid);
    }

    /// <summary>
    /// Produces the display text for a loop value based on LoopItemType. Types not listed in the
    /// cases fall to ToString. A failed cast or a null item gives an empty string instead of an
    /// exception.
    /// </summary>
    private string GetLoopItemText(object loopItem)
    {
        try
        {
            switch (LoopItemType)
            {
                case LoopExpressionFolder:
                case LoopExpressionFolderBySizeDesc:
                case LoopExpressionFolderByNameDesc:
                case LoopExpressionFolderNaturalDesc:
                case LoopExpressionFolderBySizeAsc:
                case LoopExpressionFolderByNameAsc:
                case LoopExpressionFolderNaturalAsc:
                    // Folder-type items are full paths, so only the last segment is shown. For
                    // example, "/data/in/a.txt" becomes "a.txt".
                    return Path.GetFileName((string)loopItem);
                case LoopExpressionXmlText:
                case LoopExpressionXmlTextIgnoreDtd:
                case LoopExpressionTextByLine:
                    return (string)loopItem;
                case LoopExpressionXmlNode:
                case LoopExpressionXmlNodeIgnoreDtd:
                    // XML node items are shown by their node name, not by their content.
                    return ((System.Xml.XmlNode)loopItem).Name;
                case LoopExpressionEnum:
                case LoopExpressionEnumString:
                    return loopItem.ToString();
                default:
                    return loopItem.ToString();
            }
        }
        catch
        {
            return string.Empty;
        }
    }

    public void NotifyAboutLoopInitIterationCompleted()
    {
        // Atomic, so iterations finishing on other threads can count themselves. Execute waits
        // until this counter reaches the number of iterations started.
        Interlocked.Increment(ref _loopInitCompletionCounter);
    }

    /// <summary>
    /// Marks an item and, recursively, its executed descendants as completed in Engine.Reporting. A
    /// WorkflowCondition itself is never marked, but its children still are.
    /// </summary>
    private void SetReportCompletionStatus(IWorkflowCompositeItem item)
    {
        if (item is not WorkflowCondition)
        {
            Engine.Reporting.MarkAsCompleted(item.Guid);
        }

        foreach (var child in item.Children)
        {
            switch (child)
            {
                case IWorkflowActivity:
                    // Inside a composite, an activity is marked completed only if it ran at least
                    // once during the loop.
                    if (child.IsExecutedAtLeastOnceWhenInLoop)
                    {
                        Engine.Reporting.MarkAsCompleted(child.Guid);
                    }

                    break;
                case IWorkflowCompositeItem composite:
                    // A composite child that did not run is not descended into, so none of its
                    // descendants are marked.
                    if (child.IsExecutedAtLeastOnceWhenInLoop)
                    {
                        SetReportCompletionStatus(composite);
                    }

                    break;
                default:
                    // Children that are neither activities nor composites are logged and left
                    // unmarked.
                    Logger.LogError("Encountered unexpected type of child '{child}' while setting the completion status.",
                        child);
                    break;
            }
        }
    }

    /// <summary>
    /// Lazy iterator that turns the resolved loop expression into items. The first matching prefix
    /// decides the kind. Each branch sets LoopItemType and EnumerationItemsTotal before yielding
    /// anything. If no prefix matches, nothing is yielded, so the loop runs zero iterations.
    /// </summary>
    private IEnumerable<object> GetLoopEnumeration(string loopExpression)
    {
        // Resolve the loop expression first.
        loopExpression = Engine.ResolveVariables(loopExpression, false);

        Logger.LogInformation("Loop foreach expression resolved:{loopExpression}", loopExpression);

        if (loopExpression.StartsWith(LoopExpressionEnum))
        {
            LoopItemType = LoopExpressionEnum;
            // Items are split on commas with no trimming. "[enum]a,b,c" yields "a", "b" and "c".
            // "[enum]" alone yields a single empty string.
            var tokens = loopExpression.Substring(LoopExpressionEnum.Length).Split(',');
            EnumerationItemsTotal = tokens.Length;
            foreach (string loopItem in tokens)
            {
                yield return loopItem;
            }

            yield break;
        }

        if (loopExpression.StartsWith(LoopExpressionMatch))
        {
            LoopItemType = LoopExpressionMatch;
            string initialPattern = loopExpression.Substring(LoopExpressionMatch.Length);
            // The regex is the text between "[match]" and "[string]", and the rest is the input.
            // For "[match]\d+[string]a1b22", the pattern is "\d+" and the items are "1" and "22".
            // A missing "[string]" makes Substring throw.
            string pattern = initialPattern.Substring(0, initialPattern.IndexOf(LoopExpressionMatchStringMarker, StringComparison.InvariantCulture));
            Regex regex = new Regex(pattern);
            string text = loopExpression.Substring(LoopExpressionMatch.Length + pattern.Length + LoopExpressionMatchStringMarker.Length);
            MatchCollection matches = regex.Matches(text);
            EnumerationItemsTotal = matches.Count;
            foreach (Match? match in matches)
            {
                // Zero-length matches, which patterns such as "a*" produce, are not yielded as
                // items.
                if (string.IsNullOrEmpty(match!.Value))
                {
                    continue;
                }

                yield return match.Value;
            }

            yield break;
        }

        if (loopExpression.StartsWith(LoopExpressionXmlNode))
        {
            LoopItemType = LoopExpressionXmlNode;
            // The node list is loaded with DTD parsing enabled. The helper also sets
            // EnumerationItemsTotal from the node count.
            var selectedNodes = this.SelectXmlNodesForLoopExpression(loopExpression, LoopExpressionXmlNode, true);
            foreach (System.Xml.XmlNode node in selectedNodes)
            {
                yield return node;
            }

            yield break;
        }

        if (loopExpression.StartsWith(LoopExpressionXmlNodeIgnoreDtd))
        {
            LoopItemType = LoopExpressionXmlNodeIgnoreDtd;
            // Same as the [xmlnode] branch, except that DTDs are ignored while loading.
            var selectedNodes = this.SelectXmlNodesForLoopExpression(loopExpression, LoopExpressionXmlNodeIgnoreDtd, false);
            foreach (System.Xml.XmlNode node in selectedNodes)
            {
                yield return node;
            }

            yield break;
        }

        if (loopExpression.StartsWith(LoopExpressionXmlText))
        {
            LoopItemType = LoopExpressionXmlText;
            var selectedNodes = this.SelectXmlNodesForLoopExpression(loopExpression, LoopExpressionXmlText, true);
            foreach (System.Xml.XmlNode node in selectedNodes)
            {
                // The [xmltext] variants yield each selected node's InnerText rather than the node
                // itself.
                yield return node.InnerText;
            }

            yield break;
        }

        if (loopExpression.StartsWith(LoopExpressionXmlTextIgnoreDtd))
        {
            LoopItemType = LoopExpressionXmlTextIgnoreDtd;
            var selectedNodes = this.SelectXmlNodesForLoopExpression(loopExpression, LoopExpressionXmlTextIgnoreDtd, false);
            foreach (System.Xml.XmlNode node in selectedNodes)
            {
                yield return node.InnerText;
            }

            yield break;
        }

        if (loopExpression.StartsWith(LoopExpressionFolder))
        {
            LoopItemType = LoopExpressionFolder;
            // Paths are yielded in the order the IO helper returns them, with no sorting.
            string[] paths = GetPathsForLoopExpression(loopExpression, new[]
            {
                LoopExpressionFolder,
            });
            EnumerationItemsTotal = paths.Length;
            foreach (string path in paths)
            {
                yield return path;
            }

            yield break;
        }

        if (loopExpression.StartsWith(LoopExpressionFolderByNameAsc) ||
            loopExpression.StartsWith(LoopExpressionFilesByNameAsc))
        {
            LoopItemType = LoopExpressionFolderByNameAsc;
            string[] paths = GetPathsForLoopExpression(loopExpression, new[]
            {
                LoopExpressionFolderByNameAsc,
                LoopExpressionFilesByNameAsc
            });
            EnumerationItemsTotal = paths.Length;
            // Order() sorts with the default string comparer. The natural-order branches below use
            // NaturalSortComparer with the current culture instead.
            foreach (string path in paths.Order())
            {
                yield return path;
            }

            yield break;
        }
        
        if (loopExpression.StartsWith(LoopExpressionFolderNaturalAsc) ||
            loopExpression.StartsWith(LoopExpressionFilesNaturalAsc))
        {
            LoopItemType = LoopExpressionFilesNaturalAsc;
            string[] paths = GetPathsForLoopExpression(loopExpression, new[]
            {
                LoopExpressionFolderNaturalAsc,
                LoopExpressionFilesNaturalAsc
            });
            EnumerationItemsTotal = paths.Length;
            foreach (string path in paths.Order(new NaturalSortComparer(StringComparison.CurrentCulture)))
            {
                yield return path;
            }

            yield break;
        }

        if (loopExpression.StartsWith(LoopExpressionFolderByNameDesc) ||
            loopExpression.StartsWith(LoopExpressionFilesByNameDesc))
        {
            LoopItemType = LoopExpressionFolderByNameDesc;
            string[] paths = GetPathsForLoopExpression(loopExpression, new[]
            {
                LoopExpressionFolderByNameDesc,
                LoopExpressionFilesByNameDesc
            });
            EnumerationItemsTotal = paths.Length;
            foreach (string path in paths.OrderDescending())
            {
                yield return path;
            }

            yield break;
        }
        
        if (loopExpression.StartsWith(LoopExpressionFolderNaturalDesc) ||
            loopExpression.StartsWith(LoopExpressionFilesNaturalDesc))
        {
            LoopItemType = LoopExpressionFilesNaturalAsc;
            string[] paths = GetPathsForLoopExpression(loopExpression, new[]
            {
                LoopExpressionFolderNaturalDesc,
                LoopExpressionFilesNaturalDesc
            });
            EnumerationItemsTotal = paths.Length;
            foreach (string path in paths.OrderDescending(new NaturalSortComparer(StringComparison.CurrentCulture)))
            {
                yield return path;
            }

            yield break;
        }

        if (loopExpression.StartsWith(LoopExpressionFolderBySizeAsc) ||
            loopExpression.StartsWith(LoopExpressionFilesBySizeAsc))
        {
            LoopItemType = LoopExpressionFolderBySizeAsc;
            string[] paths = GetPathsForLoopExpression(loopExpression, new[]
            {
                LoopExpressionFolderBySizeAsc,
                LoopExpressionFilesBySizeAsc
            }, true);
            EnumerationItemsTotal = paths.Length;
            // Sorting runs on the first request for an item and reads each file's metadata at that
            // point. A file that has disappeared by then makes Length throw.
            foreach (FileInfo item in paths.Select(path => new FileInfo(path)).OrderBy(fileInfo => fileInfo.Length))
            {
                yield return item.FullName;
            }

            yield break;
        }

        if (loopExpression.StartsWith(LoopExpressionFolderBySizeDesc) ||
            loopExpression.StartsWith(LoopExpressionFilesBySizeDesc))
        {
            LoopItemType = LoopExpressionFolderBySizeDesc;
            string[] paths = GetPathsForLoopExpression(loopExpression, new[]
            {
                LoopExpressionFolderBySizeDesc,
                LoopExpressionFilesBySizeDesc
            }, true);
            EnumerationItemsTotal = paths.Length;
            foreach (FileInfo item in paths.Select(path => new FileInfo(path))
                         .OrderByDescending(fileInfo => fileInfo.Length))
            {
                yield return item.FullName;
            }

            yield break;
        }

        if (loopExpression.StartsWith(LoopExpressionFolderByCreationAsc) ||
            loopExpression.StartsWith(LoopExpressionFilesByCreationAsc))
        {
            LoopItemType = LoopExpressionFolderByCreationAsc;
            string[] paths = GetPathsForLoopExpression(loopExpression, new[]
            {
                LoopExpressionFolderByCreationAsc,
                LoopExpressionFilesByCreationAsc
            }, true);
            EnumerationItemsTotal = paths.Length;
            foreach (FileInfo item in paths.Select(path => new FileInfo(path))
                         .OrderBy(fileInfo => fileInfo.CreationTime))
            {
                yield return item.FullName;
            }

            yield break;
        }

        if (loopExpression.StartsWith(LoopExpressionFolderByCreationDesc) ||
            loopExpression.StartsWith(LoopExpressionFilesByCreationDesc))
        {
            LoopItemType = LoopExpressionFolderByCreationDesc;
            string[] paths = GetPathsForLoopExpression(loopExpression, new[]
            {
                LoopExpressionFolderByCreationDesc,
                LoopExpressionFilesByCreationDesc
            }, true);

            EnumerationItemsTotal = paths.Length;
            foreach (FileInfo item in paths.Select(path => new FileInfo(path))
                         .OrderByDescending(fileInfo => fileInfo.CreationTime))
            {
                yield return item.FullName;
            }

            yield break;
        }

        if (loopExpression.StartsWith(LoopExpressionFolderByLastAccessAsc) ||
            loopExpression.StartsWith(LoopExpressionFilesByLastAccessAsc))
        {
            LoopItemType = LoopExpressionFolderByLastAccessAsc;
            string[] paths = GetPathsForLoopExpression(loopExpression, new[]
            {
                LoopExpressionFolderByLastAccessAsc,
                LoopExpressionFilesByLastAccessAsc
            }, true);
            EnumerationItemsTotal = paths.Length;
            foreach (FileInfo item in paths.Select(path => new FileInfo(path))
                         .OrderBy(fileInfo => fileInfo.LastAccessTime))
            {
                yield return item.FullName;
            }

            yield break;
        }

        if (loopExpression.StartsWith(LoopExpressionFolderByLastAccessDesc) ||
            loopExpression.StartsWith(LoopExpressionFilesByLastAccessDesc))
        {
            LoopItemType = LoopExpressionFolderByLastAccessDesc;
            string[] paths = GetPathsForLoopExpression(loopExpression, new[]
            {
                LoopExpressionFolderByLastAccessDesc,
                LoopExpressionFilesByLastAccessDesc
            }, true);
            EnumerationItemsTotal = paths.Length;
            foreach (FileInfo item in paths.Select(path => new FileInfo(path))
                         .OrderByDescending(fileInfo => fileInfo.LastAccessTime))
            {
                yield return item.FullName;
            }

            yield break;
        }

        if (loopExpression.StartsWith(LoopExpressionFolderByLastWriteAsc) ||
            loopExpression.StartsWith(LoopExpressionFilesByLastWriteAsc))
        {
            LoopItemType = LoopExpressionFolderByLastWriteAsc;
            string[] paths = GetPathsForLoopExpression(loopExpression, new[]
            {
                LoopExpressionFolderByLastWriteAsc,
                LoopExpressionFilesByLastWriteAsc
            }, true);
            EnumerationItemsTotal = paths.Length;
            foreach (FileInfo item in paths.Select(path => new FileInfo(path))
                         .OrderBy(fileInfo => fileInfo.LastWriteTime))
            {
                yield return item.FullName;
            }

            yield break;
        }

        if (loopExpression.StartsWith(LoopExpressionFolderByLastWriteDesc) ||
            loopExpression.StartsWith(LoopExpressionFilesByLastWriteDesc))
        {
            LoopItemType = LoopExpressionFolderByLastWriteDesc;
            string[] paths = GetPathsForLoopExpression(loopExpression, new[]
            {
                LoopExpressionFolderByLastWriteDesc,
                LoopExpressionFilesByLastWriteDesc
            }, true);
            EnumerationItemsTotal = paths.Length;
            foreach (FileInfo item in paths.Select(path => new FileInfo(path))
                         .OrderByDescending(fileInfo => fileInfo.LastWriteTime))
            {
                yield return item.FullName;
            }

            yield break;
        }

        if (loopExpression.StartsWith(LoopExpressionTextByLine))
        {
            LoopItemType = LoopExpressionTextByLine;
            // Everything after "[text_by_line]" is the file path. FileShare.ReadWrite lets the
            // file be opened while other processes hold it open for writing.
            string file = loopExpression.Substring(LoopExpressionTextByLine.Length);
            List<string> lines = [];
            using FileStream fs = new(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            using StreamReader sr = new(fs);
            // All lines are read before the first yield, so EnumerationItemsTotal is known up
            // front. The stream stays open until the iterator finishes or is disposed.
            for (string? read = sr.ReadLine(); read != null; read = sr.ReadLine())
            {
                lines.Add(read);
            }
            EnumerationItemsTotal = lines.Count;
            foreach (var line in lines)
            {
                yield return line;
            }

            yield break;
        }
    }


    /// <summary>
    /// Loads the XML named in the expression, registers namespaces through XmlHelper, runs the
    /// XPath and records the node count as the iteration total.
    /// </summary>
    private System.Xml.XmlNodeList SelectXmlNodesForLoopExpression(string loopExpression, string startMarker,
        bool parseDtd)
    {
        var (file, path) = this.ExtractFileAndXpathPath(loopExpression, startMarker);
        System.Xml.XmlDocument xmlDoc = this.LoadXmlDocumentForLoopExpression(file, parseDtd);
        System.Xml.XmlNamespaceManager nsmgr = new(xmlDoc.NameTable);
        XmlHelper.SetNamespaces(nsmgr, xmlDoc);
        System.Xml.XmlNodeList nodes = xmlDoc.SelectNodes(path, nsmgr);
        this.EnumerationItemsTotal = nodes.Count;
        return nodes;
    }

    /// <summary>
    /// Splits the text after the marker at "[xpath]". With the marker "[xmlnode]",
    /// "[xmlnode]data.xml[xpath]//item" gives file "data.xml" and path "//item".
    /// </summary>
    private (string, string) ExtractFileAndXpathPath(string loopExpression, string startMarker)
    {
        string fileAndXpath = loopExpression.Substring(startMarker.Length);
        int xpathMarkerIndex = fileAndXpath.IndexOf(LoopExpressionXpathMarker, StringComparison.InvariantCulture);
        string path = fileAndXpath.Substring(xpathMarkerIndex + LoopExpressionXpathMarker.Length);
        string file = fileAndXpath.Substring(0, xpathMarkerIndex);
        return (file, path);
    }

    /// <summary>
    /// Chooses an XML source. A name starting with "r_" or "p_" is an engine variable holding XML
    /// text, and a short name may refer to a backbone. Anything else is treated as a file path. The
    /// DTD setting is passed only to the XmlHelper file loads.
    /// </summary>
    private System.Xml.XmlDocument LoadXmlDocumentForLoopExpression(string file, bool parseDtd)
    {
        System.Xml.XmlDocument? xmlDoc = null;
        System.Xml.DtdProcessing dtdProcessing = parseDtd ? System.Xml.DtdProcessing.Parse : System.Xml.DtdProcessing.Ignore;
        if (file.StartsWith("r_") || file.StartsWith("p_"))
        {
            var content = this.Engine.GetVariable(file, string.Empty);
            xmlDoc = new System.Xml.XmlDocument();
            xmlDoc.LoadXml(content);
        }
        else if (file.Length < 10)
        {
            var backbones = this.Engine.GetVariable<List<IdentifiedBackbone>>("r_backbones_found", null);
            if (backbones is not null && !file.Contains(">"))
            {
                // Support short hand for backbones.
                foreach (var backbone in backbones)
                {
                    // Only the Id is lower-cased, so the short name must be given in lower case to
                    // match. For example, "bb1" matches Id "BB1_main".
                    if (string.IsNullOrEmpty(backbone.Sequence) && backbone.Id.ToLower().StartsWith(file))
                    {
                        xmlDoc = XmlHelper.LoadXmlFile(backbone.FileName, dtdProcessing);
                        break;
                    }
                }
            }

            if (xmlDoc is null)
            {
                // With no backbone match, the short name is loaded as an ordinary file path.
                xmlDoc = XmlHelper.LoadXmlFile(file, dtdProcessing);
            }
        }
        else
        {
            xmlDoc = XmlHelper.LoadXmlFile(file, dtdProcessing);
        }

        return xmlDoc;
    }

    /// <summary>
    /// Parses a folder expression as marker, optional "[toponly]", root path, then "[files]" or
    /// "[folders]" followed by a pattern. It returns the matching paths from the IO helper, or an
    /// empty array when no allowed marker matches.
    /// </summary>
    private string[] GetPathsForLoopExpression(string loopExpression,
        IEnumerable<string> allowedStartMarkers,
        bool onlyAllowFiles = false)
    {
        foreach (string marker in allowedStartMarkers)
        {
            if (!loopExpression.StartsWith(marker))
            {
                continue;
            }

            string tmp = loopExpression.Substring(marker.Length);
            bool topOnly = false;
            // Without "[toponly]" the search recurses into all subdirectories.
            if (tmp.StartsWith(LoopExpressionTopOnlyMarker))
            {
                topOnly = true;
                tmp = tmp.Substring(LoopExpressionTopOnlyMarker.Length);
            }

            // Files are returned when the text contains "[files]" or when the caller forces files.
            // Otherwise "[folders]" is the separator. For "[folder][toponly]/data[folders]abc",
            // the root is "/data", the pattern is "abc", and only top-level directories are
            // returned.
            bool filesOnly = tmp.Contains(LoopExpressionFilesMarker) || onlyAllowFiles;
            string discriminator = filesOnly ? LoopExpressionFilesMarker : LoopExpressionFoldersMarker;
            int discriminatorIndex = tmp.IndexOf(discriminator, StringComparison.InvariantCulture);
            string pattern = tmp.Substring(discriminatorIndex + discriminator.Length);
            tmp = tmp.Substring(0, discriminatorIndex);

            // The helper gets "*" as its search pattern, plus the text after the separator as an
            // extra pattern and the logger.
            return filesOnly ? Zalvavia.Workflow.Common.IO.EnumerateFiles(tmp, "*",
                    topOnly ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories,
                    pattern, Logger)
                .ToArray() : Zalvavia.Workflow.Common.IO.EnumerateDirectories(tmp, "*",
                topOnly ? SearchOption.TopDirectoryOnly : SearchOption.AllDirectories,
                pattern, Logger).ToArray();
        }

        return [];
    }


    /// <summary>
    /// Running activities registered by ExecuteLoopBody, keyed by a per-call Guid. The concurrent
    /// dictionary allows adds and removes from iterations while the timer thread reads it.
    /// </summary>
    private readonly ConcurrentDictionary<Guid, ProgressInfo> _progressInfoItems = new();
    private Timer? _progressTimer;

    /// <summary>
    /// Timer callback that re-reports one running activity per tick. It picks the entry reported
    /// the fewest times and increments that entry's Counter, so ticks rotate among long-running
    /// activities. On abort it stops the timer and drops all entries.
    /// </summary>
    private void ProgressTimerCallback(object? o)
    {
        if (this.Engine.IsAborted)
        {
            this._progressTimer?.Dispose();
            this._progressInfoItems.Clear();
            return;
        }

        try
        {
            ProgressInfo? progressInfoItem = this._progressInfoItems.Values.MinBy(entry => entry.Counter);
            if (progressInfoItem == null)
            {
                return;
            }

            // -1 for both progress values sends only the item and its note, without a progress
            // amount.
            this.Engine.ReportProgressStep(progressInfoItem.Item, -1, -1, progressInfoItem.Note);
            progressInfoItem.Counter++;
        }
        catch (Exception ex)
        {
            this.Logger.LogError(ex, "Error in ProgressTimerCallback (in loop)");
        }
    }

    /// <summary>
    /// Timer bookkeeping for one running activity: the item, its display note and how many times
    /// the timer has reported it.
    /// </summary>
    private class ProgressInfo
    {
        internal readonly IWorkflowItem Item;
        internal readonly string Note;
        internal int Counter;

        internal ProgressInfo(IWorkflowItem item, string note)
        {
            Item = item;
            Note = note;
            Counter = 0;
        }
    }

    public override void RemoveChild(IWorkflowItem item)
    {
        _children.Remove(item);
    }

    /// <summary>
    /// The old item must be a current child, or the index -1 makes the assignment throw. Replacing
    /// the first child does not change LoopInit.
    /// </summary>
    public override void ReplaceChild(IWorkflowItem oldItem, IWorkflowItem newItem)
    {
        int oldIndex = _children.IndexOf(oldItem);
        _children[oldIndex] = newItem;
    }

    public override string ToString()
    {
        return $"{nameof(WorkflowLoop)} '{Name}' (GUID: '{Guid}')";
    }

    /// <summary>
    /// Hides the base member of the same name. Execute checks the expression for this prefix before
    /// treating it as an item enumeration.
    /// </summary>
    public new const string LoopExpressionWhile = "[while]";
    
    private const string LoopExpressionEnum = "[enum]";
    private const string LoopExpressionEnumString = "[enum_string]";
    private const string LoopExpressionMatch = "[match]";
    private const string LoopExpressionMatchStringMarker = "[string]";
    private const string LoopExpressionXmlNode = "[xmlnode]";
    private const string LoopExpressionXmlNodeIgnoreDtd = "[xmlnode_ignoredtd]";
    private const string LoopExpressionXmlText = "[xmltext]";
    private const string LoopExpressionXmlTextIgnoreDtd = "[xmltext_ignoredtd]";
    private const string LoopExpressionXpathMarker = "[xpath]";
    private const string LoopExpressionFolder = "[folder]";
    private const string LoopExpressionFolderByNameAsc = "[folder_by_name_asc]";
    private const string LoopExpressionFilesByNameAsc = "[files_by_name_asc]";
    private const string LoopExpressionFolderByNameDesc = "[folder_by_name_desc]";
    private const string LoopExpressionFilesByNameDesc = "[files_by_name_desc]";
    private const string LoopExpressionFolderNaturalAsc = "[folder_natural_asc]";
    private const string LoopExpressionFilesNaturalAsc = "[files_natural_asc]";
    private const string LoopExpressionFolderNaturalDesc = "[folder_natural_desc]";
    private const string LoopExpressionFilesNaturalDesc = "[files_natural_desc]";
    private const string LoopExpressionFolderBySizeAsc = "[folder_by_size_asc]";
    private const string LoopExpressionFilesBySizeAsc = "[files_by_size_asc]";
    private const string LoopExpressionFolderBySizeDesc = "[folder_by_size_desc]";
    private const string LoopExpressionFilesBySizeDesc = "[files_by_size_desc]";
    private const string LoopExpressionFolderByCreationAsc = "[folder_by_creation_asc]";
    private const string LoopExpressionFilesByCreationAsc = "[files_by_creation_asc]";
    private const string LoopExpressionFolderByCreationDesc = "[folder_by_creation_desc]";
    private const string LoopExpressionFilesByCreationDesc = "[files_by_creation_desc]";
    private const string LoopExpressionFolderByLastAccessAsc = "[folder_by_lastaccess_asc]";
    private const string LoopExpressionFilesByLastAccessAsc = "[files_by_lastaccess_asc]";
    private const string LoopExpressionFolderByLastAccessDesc = "[folder_by_lastaccess_desc]";
    private const string LoopExpressionFilesByLastAccessDesc = "[files_by_lastaccess_desc]";
    private const string LoopExpressionFolderByLastWriteAsc = "[folder_by_lastwrite_asc]";
    private const string LoopExpressionFilesByLastWriteAsc = "[files_by_lastwrite_asc]";
    private const string LoopExpressionFolderByLastWriteDesc = "[folder_by_lastwrite_desc]";
    private const string LoopExpressionFilesByLastWriteDesc = "[files_by_lastwrite_desc]";
    /// <summary>
    /// Optional marker right after a folder or files prefix. It limits enumeration to the top
    /// directory.
    /// </summary>
    private const string LoopExpressionTopOnlyMarker = "[toponly]";
    private const string LoopExpressionFilesMarker = "[files]";
    private const string LoopExpressionFoldersMarker = "[folders]";
    private const string LoopExpressionTextByLine = "[text_by_line]";

    /// <summary>
    /// Number of items the current enumeration produces, set before the first item is yielded.
    /// ExecuteLoopBody multiplies it by the child count to form the progress total. A [while] loop
    /// does not update it.
    /// </summary>
    private int EnumerationItemsTotal { get; set; }
}
