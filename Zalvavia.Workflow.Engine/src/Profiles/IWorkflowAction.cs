using System.Collections.Generic;
using Zalvavia.Workflow.Engine.Extensions;

namespace Zalvavia.Workflow.Engine.Profiles;

/// <summary>
/// A single action of an activity, bound at run time to an extension implementation.
/// </summary>
public interface IWorkflowAction : IWorkflowItem
{
    string? ReportSubject { get; }

    /// <summary>
    /// Wrapped form of the subject, for resolution by GetFromWrapped.
    /// </summary>
    string? ReportSubjectWrapped { get; }

    /// <summary>
    /// Id used to look up Implementation through GetActionImplementation.
    /// </summary>
    string? ImplementationId { get; }

    IWorkflowActivity? Activity { get; }

    string? Title { get; }

    string? Help { get; }

    /// <summary>
    /// Position within the owning activity; GetActionByActionIndex uses it.
    /// </summary>
    int Index { get; }

    string? LicenseKey { get; }

    IEnumerable<ActionParameter> Parameters { get; }

    /// <summary>
    /// The implementation which this profile-defined instance belongs to. Should not be null in a correctly setup instance.
    /// </summary>
    IWorkflowExtensionAction? Implementation { get; set; }
}
