/*
 * Composite item contract: an item with children, a GUID and original GUID, a dependency,
 * parallel, visibility, resume and summary flags, a comment, and descendant lookup.
 */
using System.Collections.Generic;
using System.Text;

namespace Zalvavia.Workflow.Engine.Profiles;

public interface IWorkflowCompositeItem : IWorkflowItem, ExtensionContracts.v1.IWorkflowCompositeItem
{
    string OriginalGuid { get; }

    string Guid { get; }

    string? DependsOn { get; }

    bool ExecuteInParallel { get; }

    bool IsVisible { get; }

    bool IsResumePoint { get; }

    int ProgressAnchor { get; }

    bool ShowInSummary { get; }

    string? LinkedTo { get; }

    IEnumerable<IWorkflowItem> Children { get; }

    string? Comment { get; }

    bool IsCommentVisible { get; }

    bool ContainsDescendant(string itemId);

    IWorkflowItem? GetDescendant(string itemId);

    /// <summary>
    /// Returns void, so its output is whatever it appends to the caller's StringBuilder; level is
    /// an int depth.
    /// </summary>
    void AppendStructure(StringBuilder stringBuilder, int level);
}
