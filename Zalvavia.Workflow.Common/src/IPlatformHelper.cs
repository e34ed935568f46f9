/*
 * Puts the lookup of a process's parent process id behind an interface.
 */
namespace Zalvavia.Workflow.Common
{
    public interface IPlatformHelper
    {
        int GetParentProcessId(int processId);
    }
}
