/*
 * Base item contract: parent links, id and condition, enabled, completed, aborted, skipped and
 * loop state, previous and next item, layout rectangles, and execution with mod parameters.
 */
using System;

namespace Zalvavia.Workflow.Engine.Profiles;

public interface IWorkflowItem : ExtensionContracts.v1.IWorkflowItem
{
    IWorkflowCompositeItem? Parent { get; set; }

    IWorkflowCompositeItem? ParentExcludingConditions { get; }

    string Id { get; }

    string? Condition { get; }

    string? ConditionHelp { get; }

    bool IsEnabled { get; set; }

    bool IsCompleted { get; set; }

    int Completions { get; }

    bool IsAborted { get; set; }

    bool IsExitPoint { get; }

    string? PreviousItem { get; }

    string? NextItem { get; set; }

    bool IsBreakPoint { get; }

    bool IsLoopContext { get; }

    bool IsSkipped { get; set; }

    bool IsExecutedAtLeastOnceWhenInLoop { get; set; }

    Rectangle Size { get; }

    Rectangle SizeCondition { get; }

    Rectangle SizeComment { get; }

    void Execute(ModParams modParams);

    /// <summary>
    /// checkExistence is a caller-supplied Func&lt;string, bool&gt;; NextItem also has a setter, so
    /// it can be assigned directly as well.
    /// </summary>
    void ApplyNextItem(Func<string, bool> checkExistence);

    void ResetCompletion();
}
