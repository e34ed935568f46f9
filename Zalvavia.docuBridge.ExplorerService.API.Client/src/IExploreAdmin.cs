using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;

namespace Zalvavia.docuBridge.ExplorerService.API.Client.Legacy.v1
{
    /// <summary>
    /// Administrative reads of the docuBridge explorer service.
    /// </summary>
    public interface IExploreAdmin
    {
        DictionaryResultDTO GetDictionary(string key, bool forceDatabaseAsSource = false, bool useCache = true);
    }
}
