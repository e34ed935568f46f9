/*
 * Base class for workflow items that own children: it supplies tree lookups by GUID, an indented
 * text dump of the structure, recursive skip marking and completion reset, and the resume-point
 * snapshot that activities and groups take before running their children. Subclasses decide how
 * Children is stored and how a child is removed or replaced.
 */
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Engine.Profiles;

public abstract class WorkflowCompositeItem(ILogger logger, IEngineContainer engine, bool isLoopContext)
    : WorkflowItem(logger, engine, isLoopContext), IWorkflowCompositeItem
{
    public abstract IEnumerable<IWorkflowItem> Children { get; }

    public bool ExecuteInParallel { get; set; }
    public bool IsResumePoint { get; set; }
    public int ProgressAnchor { get; set; }
    public bool IsCommentVisible { get; set; }
    public string OriginalGuid { get; set; } = string.Empty;
      public abstract void RemoveChild(IWorkflowItem item);

    public abstract void ReplaceChild(IWorkflowItem oldItem, IWorkflowItem newItem);

    public string DependsOn { get; set; } = string.Empty;
    public bool IsVisible { get; set; } = true;
    public bool ShowInSummary { get; set; } = true;
    public string LinkedTo { get; set; } = string.Empty;
    public string Comment { get; set; } = string.Empty;

    public bool ContainsDescendant(string itemId) => GetDescendant(itemId) != null;

    /// <summary>
    /// Makes this item the parent of each of its current children.
    /// </summary>
    public void SetAsParentOfChildren()
    {
        foreach (var child in Children)
            child.Parent = this;
    }

    /// <summary>
    /// Depth-first in child order: each child's GUID is compared before searching inside it, and
    /// the first match wins; null when nothing matches.
    /// </summary>
    public IWorkflowItem GetDescendant(string itemId)
    {
        foreach (var child in Children)
        {
            if (child.Guid == itemId)
            {
                return child;
            }
            
            if (child is IWorkflowCompositeItem childCI
                && childCI.GetDescendant(itemId) is { } result)
            {
                return result;
            }
        }
        return null;
    }

    /// <summary>
    /// Writes one line per item, indented one tab per level; e.g. at level 0 the item has no tab,
    /// its children one, and the children of a composite child two.
    /// </summary>
    public virtual void AppendStructure(StringBuilder stringBuilder, int level)
    {
        stringBuilder.Append('\t', level).AppendLine(ToString());
        foreach (var child in Children)
        {
            if (child is IWorkflowCompositeItem compositeChild)
            {
                compositeChild.AppendStructure(stringBuilder, level + 1);
            }
            else
            {
                stringBuilder.Append('\t', level + 1).AppendLine(child.ToString());
            }
        }
    }

    /// <summary>
    /// Predicate handed to ApplyNextItem. An empty id never matches, the "[End Workflow]" marker
    /// always does, and otherwise the id must be a direct child's GUID or be found by a condition
    /// child's TryToGetNextItems, which also searches conditions nested in it; other composite
    /// children are not searched.
    /// </summary>
    protected bool ContainsChild(string itemId)
    {
        if (string.IsNullOrEmpty(itemId))
        {
            return false;
        }
        if (itemId.Equals("[End Workflow]"))
        {
            return true;
        }
        return Children.Any(child => itemId.Equals(child.Guid) || child is WorkflowCondition { } conditionChild && conditionChild.TryToGetNextItems(itemId).Count > 0);
    }

    /// <summary>
    /// Marks item and every item below it as skipped.
    /// </summary>
    protected void SetSkippedStatus(IWorkflowItem item)
    {
        item.IsSkipped = true;
        if (item is not IWorkflowCompositeItem childWithChildren)
        {
            return;
        }
        foreach (var child in childWithChildren.Children)
        {
            SetSkippedStatus(child);
        }
    }

    protected void CreateResumePointIfRequested()
    {
        var resumeGuid = Engine.GetVariable("p_profile_resume_at", string.Empty);
        if (resumeGuid.Equals("[End Workflow]"))
        {
            // We do not want to create a new resume point if one got reached as resume point
            return;
        }

        // The resume variable holds this GUID only while variables are persisted and the snapshot
        // is saved, then it is cleared, so the saved state resumes here while the running workflow
        // does not treat it as a resume target; WorkflowCondition reads this variable on each run.
        if (IsResumePoint)
        {
            Engine.SetVariable("p_profile_resume_at", Guid);
            Engine.SetVariable("r_is_configured_resumepoint", true);
            Engine.PersistVariables(Engine.Reporting.ReportFolder);
            Engine.Reporting.SaveReportSnapshot(string.Empty, true, false, false);
            Logger.LogInformation($"Rule says: Snapshot taken (for resuming right here)");
            Engine.ReportProgressMain(this, "SnapshotInfo:" + Guid);
            Engine.SetVariable("p_profile_resume_at", string.Empty);
        }
    }
    
    /// <summary>
    /// Resets this item first, then each child, so the whole subtree ends up reset.
    /// </summary>
    public override void ResetCompletion()
    {
        base.ResetCompletion();
        foreach (IWorkflowItem item in Children)
        {
            item.ResetCompletion();
        }
    }
}
