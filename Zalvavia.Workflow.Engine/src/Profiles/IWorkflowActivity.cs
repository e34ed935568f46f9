/*
 * Activity contract adding identifiers, severity, loop flags, references and report text to a
 * composite item, plus lookup of an action by index.
 */
using System.Collections.Generic;

namespace Zalvavia.Workflow.Engine.Profiles;

public interface IWorkflowActivity : ExtensionContracts.v1.IWorkflowActivity, IWorkflowCompositeItem
{
    string Id { get; }

    string Guid { get; }

    int Severity { get; set; }

    bool IsAccumulativeCounting { get; }

    bool IsLoopInit { get; }

    List<string> References { get; }

    string? OtherActivitiesAffected { get; }

    string? ReportName { get; }

    string? ReportTitle { get; }

    string? ReportStyle { get; }

    string? ShortText { get; }

    string? Help { get; }

    bool IsLoopExit { get; set; }

    /// <summary>
    /// The result is nullable, so callers must handle a missing action.
    /// </summary>
    IWorkflowAction? GetActionByActionIndex(int actionIndex);
}
