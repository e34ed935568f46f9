/*
 * A workflow action bound to an extension implementation, which is looked up by id once at
 * construction. Execute first applies breakpoints, resume status, enabled state, suspension and
 * completion of PreviousItem. If the implementation is missing, the action is marked aborted and a
 * finding is reported. An unlicensed implementation still runs but adds a finding. Otherwise the
 * implementation runs with resolved parameters, out_file and out_var are handled, and IsCompleted
 * is set; any exception becomes a finding instead of propagating.
 */
using Zalvavia.Workflow.Common;
using Zalvavia.Workflow.Engine.Extensions;
using Zalvavia.Workflow.Engine.Licensing;
using Zalvavia.Workflow.Engine.Utils;
using Microsoft.Extensions.Logging;

namespace Zalvavia.Workflow.Engine.Profiles;

public class WorkflowAction : WorkflowItem, IWorkflowAction
{
    private readonly ActionParameter[] _parameters;

    public IWorkflowExtensionAction? Implementation { get; set; }
    public string ImplementationId { get; }

    /// <summary>
    /// Returns the nearest enclosing activity, passing through conditions and groups; throws when
    /// there is none.
    /// </summary>
    public IWorkflowActivity Activity
    {
        get
        {
            var parent = Parent;

            while (parent != null)
            {
                if (parent is IWorkflowActivity activity)
                    return activity;

                parent = parent.Parent;
            }

            throw new InvalidProfileStructureException($"Action '{this}' is not inside an activity.");
        }
    }

    /// <summary>
    /// Help is preferred, then the implementation name, then an empty string.
    /// </summary>
    public string Title
    {
        get
        {
            if (!string.IsNullOrEmpty(Help))
                return Help;

            return Implementation?.Name ?? string.Empty;
        }
    }

    /// <summary>
    /// Null when the implementation was not found.
    /// </summary>
    public string LicenseKey => Implementation?.LicenseKey!;
    public IEnumerable<ActionParameter> Parameters => _parameters;
    public int Index { get; set; }
    public string ReportSubject { get; set; } = string.Empty;
    public string ReportSubjectWrapped { get; set; } = string.Empty;
    public string Help { get; set; } = string.Empty;

    public WorkflowAction(ILogger<WorkflowAction> logger, IEngineContainer engine, string implementationId, IEnumerable<ActionParameter> parameters, bool isLoopContext)
        : base(logger, engine, isLoopContext)
    {
        ImplementationId = implementationId;
        // The parameters are copied once, so later changes to the passed sequence do not affect
        // this action.
        _parameters = parameters.ToArray();
        Implementation = engine.GetActionImplementation(implementationId);
    }

    public override void Execute(ModParams modParams)
    {
        // Sets the engine's suspend flag, which Profile.Run checks after each root item returns.
        if (IsBreakPoint)
            Engine.IsSuspended = true;

        if (!CheckResumeStatus())
            return;

        // If is disabled or profile execution is suspended
        if (!IsEnabled || Engine.IsSuspended)
            return;

        if (!string.IsNullOrEmpty(PreviousItem))
        {
            // PreviousItem is a GUID looked up in the engine's loaded profile; if it is missing or
            // not completed, the action returns without being marked aborted, so a later call can
            // still run it.
            var previousItem = Engine.LoadedProfile.GetItem(PreviousItem);

            // don't execute a rule if the preceding item has not been completed
            if (previousItem == null || !previousItem.IsCompleted)
                return;
        }

        if (Implementation == null)
        {
            IsAborted = true; // don't execute again
            Logger.LogError("Error in implementation call for {guid}. The extension module ({implementationId}) was not found.", Guid, ImplementationId);
            Engine.Reporting.AddFinding(this, null, modParams, Engine.Localization.AddWrapper("i18n_rule_error_processing"), false, false, false, "Could not load the required extension module (" + ImplementationId +") for " + Guid);
            return;
        }

        // An unlicensed implementation is only reported; execution continues.
        if (!Engine.License.IsExtensionLicensed(Implementation.LicenseKey))
            Engine.Reporting.AddFinding(this, null, modParams, Engine.Localization.AddWrapper("i18n_rule_not_licensed_subject"), false, false, false, Engine.Localization.AddWrapper("i18n_rule_not_licensed_text"));

        var parameters = new ActionParameters(Engine, _parameters, modParams);

        try
        {
            Logger.LogTrace("Executing action \"{internalId}\" (\"{humanReadableDescription}\")", Guid, Implementation.ToHumanReadableString());
            Implementation.Execute(this, parameters);

            // out_file and out_var are processed only after the implementation returns without
            // throwing, and their conditions are evaluated with null context arguments.
            if (parameters.Names.Contains("out_file"))
                IO.OutFile(condition => Engine.EvaluateCondition(condition, null, null, false), Logger, parameters.GetParameterResolved("out_file", false));

            if (parameters.Names.Contains("out_var"))
                IO.OutVar(condition => Engine.EvaluateCondition(condition, null, null, false), Engine.GetVariable<string>, Engine.SetVariable<object>, Logger, parameters.GetParameterResolved("out_var", false));

            // Set only on success, so items that name this action as PreviousItem stay blocked
            // after a failure.
            IsCompleted = true; // give the "preceding member" a clue that this action is finished

            // Report progress on every action if you are in editor debug mode
            if (Engine.GetVariable<bool>("r_editor_debug"))
                Engine.ReportProgressStep(this, -1, -1, $"#DEBUG#{Guid}");

            Logger.LogTrace("Executed action \"{internalId}\" (\"{humanReadableDescription}\")", Guid, Implementation.ToHumanReadableString());
        }
        catch (Exception ex)
        {
            // The exception is logged with the enclosing non-condition parent's Guid and turned
            // into a finding; it is not rethrown, so Profile.Run goes on to the next item.
            Logger.LogError(ex, "Error in rule {activityId}/{actionId}/{implementationId}.", ParentExcludingConditions!.Guid, Guid, Implementation.Id);
            Engine.Reporting.AddFinding(this, null, modParams, Engine.Localization.AddWrapper("i18n_rule_error_processing"), false, false, false, ex.Message);
        }
    }

    public override string ToString()
    {
        return $"{nameof(WorkflowAction)} '{Title}' (GUID: '{Guid}') ({Implementation?.ToHumanReadableString() ?? ImplementationId})";
    }
}
