/*
 * Declares an async lookup mapping a local path to a flagged storage-location path.
 */
namespace Zalvavia.Workflow.ServiceAbstractions;

public interface IStorageServices
{
    Task<(bool, string)> GetStorageLocationPathAsync(string localPath);
}
