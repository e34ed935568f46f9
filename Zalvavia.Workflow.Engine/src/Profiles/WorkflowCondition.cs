/*
 * A two-branch workflow item: when enabled and its expression evaluates true, the Yes branch runs
 * and control may then continue into the No branch at a jump target; otherwise the No branch runs.
 * Jumps follow each item's NextItem and are resolved by TryToGetNextItems, which finds a GUID in
 * the branches, including nested conditions, and returns it with everything after it. A pending
 * resume target from the engine variable p_profile_resume_at seeds the first jump.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Engine.Profiles;

public class WorkflowCondition : WorkflowCompositeItem
{
#region Properties

    /// <summary>
    /// Yes items first, then No items, recomputed on each read.
    /// </summary>
    public override IEnumerable<IWorkflowItem> Children => YesBranch.Concat(NoBranch);

    public List<IWorkflowItem> YesBranch = [];
    public List<IWorkflowItem> NoBranch = [];

#endregion Properties

    public WorkflowCondition(ILogger<WorkflowCondition> logger, IEngineContainer engine, bool isLoopContext)
        : base(logger, engine, isLoopContext)
    {
        // -1 lies outside the ProgressAnchor >= 0 range that WorkflowGroup counts as a progress
        // anchor.
        ProgressAnchor = -1;
    }

    public List<IWorkflowItem> TryToGetNextItems(string nextItemGuid) => 
        TryToGetNextItems([YesBranch, NoBranch], nextItemGuid);

    /// <summary>
    /// Scans the lists in order; once the GUID is found, it and every later item in the same list
    /// are returned, and later lists are not scanned. A match inside a nested condition contributes
    /// that condition's result, not the condition itself, so those items later run without it being
    /// evaluated. E.g. list [A, C, B] where C's Yes branch is [X, Y] and the target is X gives [X,
    /// Y, B]. An empty GUID or no match gives an empty list.
    /// </summary>
    private static List<IWorkflowItem> TryToGetNextItems(IEnumerable<IWorkflowItem>[] itemListsToCheck, string nextItemGuid)
    {
        var nextItems = new List<IWorkflowItem>();
        var foundLocation = false;
        if (string.IsNullOrEmpty(nextItemGuid))
        {
            return nextItems;
        }

        foreach (var itemList in itemListsToCheck)
        {
            foreach (var item in itemList)
            {
                if (foundLocation || item.Guid == nextItemGuid)
                {
                    nextItems.Add(item);
                    foundLocation = true;
                    continue;
                }

                if (item is not WorkflowCondition condition)
                {
                    continue;
                }
                var subItemsFound = condition.TryToGetNextItems(nextItemGuid);
                if (subItemsFound.Count <= 0)
                {
                    continue;
                }
                nextItems.AddRange(subItemsFound);
                foundLocation = true;
            }

            if (foundLocation)
            {
                break;
            }
        }

        return nextItems;
    }
    
    #region Execution

    public override void Execute(ModParams modParams)
    {
        IsAborted = false;
        IsSkipped = false;
        IsExitPoint = false;

        // When the resume target is the first Yes item, running the branch from its start reaches
        // it anyway, so both the target and the engine variable are cleared.
        NextItem = Engine.GetVariable("p_profile_resume_at", string.Empty);
        if (YesBranch.FirstOrDefault()?.Guid == NextItem)
        {
            NextItem = string.Empty;
            Engine.SetVariable("p_profile_resume_at", string.Empty);
        }

        IEnumerable<IWorkflowItem> sequence;
        // A disabled condition skips evaluation and runs the No branch.
        if (IsEnabled && Engine.EvaluateCondition(Condition, ConditionHelp, modParams, ParentExcludingConditions is WorkflowActivity))
        {
            foreach (var item in YesBranch)
            {
                // Items are skipped until the pending target is reached; after each item its
                // NextItem becomes the target, and an empty one lets the following items run.
                if (!string.IsNullOrEmpty(NextItem) && item.Guid != NextItem)
                {
                    continue;
                }

                if (Engine.IsAborted)
                {
                    break;
                }
                item.Execute(modParams);
                if (item.IsExitPoint)
                {
                    IsExitPoint = true;
                    break;
                }
                NextItem = item.NextItem;
            }
            // Control moves into the No branch only when the last target lies there; an empty
            // target yields an empty list, so a true condition normally ends after its Yes branch.
            sequence = TryToGetNextItems([NoBranch], NextItem);
        }
        else
        {
            sequence = NoBranch;
        }
        var nextSequence = new List<IWorkflowItem>();
        // Each pass runs a sequence until an item names a jump; the No-branch items from that
        // target on become the next pass. E.g. with No = [P, Q, R] and P.NextItem = R, the first
        // pass runs P and the second runs R. A target outside the No branch ends the loop and
        // leaves NextItem set for the caller; an exit point or abort also ends it, since
        // nextSequence is reset at the start of each pass.
        do
        {
            if (nextSequence.Count > 0)
            {
                sequence = nextSequence;
            }
            nextSequence = [];
            foreach (var item in sequence)
            {
                if (!string.IsNullOrEmpty(NextItem) && item.Guid != NextItem)
                {
                    continue;
                }

                if (Engine.IsAborted)
                {
                    break;
                }
                item.Execute(modParams);
                if (item.IsExitPoint)
                {
                    IsExitPoint = true;
                    break;
                }
                NextItem = item.NextItem;

                if (string.IsNullOrEmpty(item.NextItem))
                {
                    continue;
                }

                nextSequence = TryToGetNextItems([NoBranch], NextItem);
                break;
            }
        } while (nextSequence.Count > 0);
        // Set however the run ended, including abort, exit point or skipped items.
        IsCompleted = true;
        IsExecutedAtLeastOnceWhenInLoop = true;
    }

#endregion Execution

    /// <summary>
    /// Removes the item from whichever branch holds it.
    /// </summary>
    public override void RemoveChild(IWorkflowItem item)
    {
        YesBranch.Remove(item);
        NoBranch.Remove(item);
    }

    public override void ReplaceChild(IWorkflowItem oldItem, IWorkflowItem newItem)
    {
        // Replaces the first occurrence in each branch; an item found in neither leaves both
        // unchanged.
        var yesIndex = YesBranch.IndexOf(oldItem);
        if (yesIndex >= 0)
        {
            YesBranch[yesIndex] = newItem;
        }
        var noIndex = NoBranch.IndexOf(oldItem);
        if (noIndex >= 0)
        {
            NoBranch[noIndex] = newItem;
        }
    }

    /// <summary>
    /// Branch headers sit one tab below the condition and branch items two, e.g. at level 0 "Yes
    /// Branch" has one tab and its items two.
    /// </summary>
    public override void AppendStructure(StringBuilder stringBuilder, int level)
    {
        stringBuilder.Append('\t', level).AppendLine(ToString());
        stringBuilder.Append('\t', level+1).AppendLine("Yes Branch");
        foreach (var child in YesBranch)
        {
            if (child is IWorkflowCompositeItem compositeChild)
            {
                compositeChild.AppendStructure(stringBuilder, level + 2);
            }
            else
            {
                stringBuilder.Append('\t', level + 2).AppendLine(child.ToString());
            }
        }
        stringBuilder.Append('\t', level + 1).AppendLine("No Branch");
        foreach (var child in NoBranch)
        {
            if (child is IWorkflowCompositeItem compositeChild)
            {
                compositeChild.AppendStructure(stringBuilder, level + 2);
            }
            else
            {
                stringBuilder.Append('\t', level + 2).AppendLine(child.ToString());
            }
        }
    }

    public override string ToString() => $"{nameof(WorkflowCondition)} '{ConditionHelp}' (GUID: '{Guid}', Condition: '{Condition}')";
}
