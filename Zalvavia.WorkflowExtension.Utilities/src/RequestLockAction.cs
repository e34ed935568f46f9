/*
 * Acquires a named lock through ILockProvider as a workflow action, with a wait timeout and an
 * auto-release timeout. The current job id from "r_job_id" is passed to the provider and used for
 * progress. It presets success to "true" and error to "", and shows optional progress text before
 * requesting. Each provider exception type is mapped to its own message through
 * engine.HandleError.
 */
using Zalvavia.Workflow.Engine.ExtensionContracts.v1;

namespace Zalvavia.Workflow.Extension.Utilities;

public class RequestLockAction(
    IWorkflowEngine engine,
    ILockProvider lockProvider) : IWorkflowExtensionAction
{
    public IEnumerable<string> Parameters { get; } =
        new HashSet<string>
        {
            "save_success_to",
            "report_error",
            "save_error_to",
            "lock_name",
            "lock_path",
            "timeout_wait",
            "timeout_auto_release",
            "progress_text",
            "create_lock_folder",
        };

    public string Id => ActionIds.RequestLock.ToString();

    public string Category => "Tools and Utilities";

    public string Subject => "Concurrency";

    public string Name => "Request Lock";

    public string LicenseKey => "General";

    public void Execute(IWorkflowAction action, IActionParameters parameters)
    {
        var lockName = (parameters.GetParameterResolved("lock_name", defaultValue: string.Empty)).Trim();

        var lockPath = (parameters.GetParameterResolved("lock_path", defaultValue: string.Empty)).Trim();
        var createLockFolder = engine.BoolFromString(parameters.GetParameterResolved("create_lock_folder", defaultValue: "false"));
        var timeoutWait = (parameters.GetParameterResolved("timeout_wait", defaultValue: string.Empty)).Trim();
        var timeoutAutoRelease = (parameters.GetParameterResolved("timeout_auto_release", defaultValue: string.Empty)).Trim();
        var progressText = (parameters.GetParameterResolved("progress_text", defaultValue: string.Empty)).Trim();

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

        // The same job id goes to the progress display and to AcquireLock.
        var jobId = engine.GetVariable("r_job_id", string.Empty);
        // Progress is shown only when progress_text is given. It shows 0 of 1 with that message
        // while the request runs.
        if (!string.IsNullOrEmpty(progressText))
        {
            engine.SetProgressText(action, new Progress { Message = progressText, Total = 1, Current = 0 }, jobId);
        }

        try
        {
            // A failed parse leaves 0. An empty or non-numeric value such as "abc" therefore
            // reaches the provider as 0, and no error is reported for it.
            _ = int.TryParse(timeoutWait, out var wait);
            _ = int.TryParse(timeoutAutoRelease, out var release);
            lockProvider.AcquireLock(lockName, lockPath, createLockFolder, wait, release, jobId);


        }
        catch (LockNameMissingException)
        {
            engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, wrappedErrorText: "Missing lock name");
        }

        catch (CreateLockDirectoryException exn)
        {
            // Only the inner exception is passed on, which may be null. The wrapper's own message
            // is replaced by the fixed text.
            engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, wrappedErrorText: "Error creating lock path", exc: exn.InnerException);
        }
        catch (LockAlreadyAcquiredException)
        {
            engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, wrappedErrorText: $"Lock already set:{lockName}");
        }
        catch (LockTimeoutException exn)
        {
            // As above, the inner exception of the timeout is passed rather than the timeout
            // itself.
            engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, wrappedErrorText: "Could not obtain lock in time", exc: exn.InnerException);

        }
        catch (Exception exn)
        {
            engine.HandleError(action, saveSuccessTo, saveErrorTo, reportError, wrappedErrorText: "Error requesting lock", exc: exn);

        }
    }
}
