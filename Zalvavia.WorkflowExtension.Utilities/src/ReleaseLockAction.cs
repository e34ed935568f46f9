/*
 * Releases a named lock through ILockProvider as a workflow action. It presets success to "true"
 * and error to "". After a release it clears the job's progress display. Each provider exception
 * type is mapped to its own message through engine.HandleError, which receives the same success
 * and error targets.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.Utilities;

public class ReleaseLockAction(
    IWorkflowEngine engine,
    ILockProvider lockProvider) : IWorkflowExtensionAction
{
    public IEnumerable<string> Parameters { get; } =
        new HashSet<string>
        {
            "save_success_to",
            "report_error",
            "save_error_to",
            "lock_name"
        };

    public string Id => ActionIds.ReleaseLock.ToString();

    public string Category => "Tools and Utilities";

    public string Subject => "Concurrency";

    public string Name => "Release Lock";

    public string LicenseKey => "General";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        // The name is trimmed before the provider sees it. An all-space name therefore reaches the
        // provider as "".
        var lockName = (parameters.GetParameterResolved("lock_name", defaultValue: string.Empty)).Trim();
        //set output variables
        var saveSuccessTo = (parameters.GetParameterResolved("save_success_to", defaultValue: string.Empty)).Trim();
        var saveErrorTo = (parameters.GetParameterResolved("save_error_to", defaultValue: string.Empty)).Trim();
        var reportError = engine.BoolFromString(parameters.GetParameterResolved("report_error", defaultValue: "false"));

        if (!string.IsNullOrEmpty(saveErrorTo))
        {
            engine.SetVariable(saveErrorTo, string.Empty);
        }

        if (!string.IsNullOrEmpty(saveSuccessTo))
        {
            engine.SetVariable(saveSuccessTo, "true");
        }

        try
        {
            lockProvider.ReleaseLock(lockName);
            // Runs only after a successful release. It resets progress to 0 of 1 with no message,
            // for the job id held in "r_job_id".
            engine.SetProgressText(action, new Progress { Total = 1, Current = 0 }, engine.GetVariable("r_job_id", string.Empty));
        }
        catch (LockNameMissingException)
        {
            // Specific lock exceptions are caught before the general one, so each gets its own
            // message.
            engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, wrappedErrorText: "Missing lock name");
        }
        catch (LockNotFoundException)
        {
            engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, wrappedErrorText: $"Lock not found:{lockName}");
        }
        catch (Exception exn)
        {
            // Any other failure passes the exception itself to HandleError, not only a message.
            engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, wrappedErrorText: "Error", exc: exn);
        }

    }
}
