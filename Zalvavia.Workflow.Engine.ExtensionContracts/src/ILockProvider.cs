/*
 * Named locks: acquire with an optional path, retry and auto-release timeouts and job id, release
 * by name, and a cleanup call.
 */
namespace Zalvavia.Workflow.Engine.ExtensionContracts.v1
{
    public interface ILockProvider
    {
        void AcquireLock(string name, string path = null, bool createPath = false, int retryTimeoutSeconds = 0, int autoReleaseTimeoutSeconds = 0, string jobId = null);
        void ReleaseLock(string name);
        void Cleanup();
    }
}
