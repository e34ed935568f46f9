/*
 * Contract for asynchronously mapping a local path to a storage-location path, with a success
 * flag.
 */
using System.Threading.Tasks;

namespace ZALVAVIA.Automator.DocuBridge222
{
    public interface IStorageServices
    {
        Task<(bool, string)> GetStorageLocationPathAsync(string localPath);
    }
}
