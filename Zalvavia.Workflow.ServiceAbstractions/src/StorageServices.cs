/*
 * Translates local file paths into location-relative storage paths, using a cache of storage
 * locations fetched from the storage services client. Each lookup holds a one-slot semaphore,
 * refreshes the cache once it is at least a minute old, then prefix-matches the path against each
 * cached location.
 */
using Zalvavia.StorageServices.API.Client.v5;

namespace Zalvavia.Workflow.ServiceAbstractions;

public class StorageServices : IStorageServices
{
    public StorageServices(IStorageServicesClient systemClient)
    {
        _systemClient = systemClient;
    }

    #region Fields

    private readonly IStorageServicesClient _systemClient;
    private readonly TimeSpan _updateInterval = TimeSpan.FromMinutes(1); 
    private readonly SemaphoreSlim _lock = new(1);
    private readonly Dictionary<string, LocationDto> _locations = [];
    private DateTimeOffset _lastUpdate = DateTimeOffset.MinValue;

    #endregion
    
    #region Methods

    private async Task UpdateIfNecessary()
    {
         if (DateTimeOffset.Now - _lastUpdate < _updateInterval) return;
         
         // The cache is emptied before fetching, so a failing fetch leaves it empty with the old
         // timestamp, and the next call retries.
         _locations.Clear();
         var locations = await _systemClient.Locations_GetAllAsync(true, true); 
         
         foreach (var locationInfo in locations)
             _locations[locationInfo.Id] = await _systemClient.Locations_GetAsync(locationInfo.Id);
         
         _lastUpdate = DateTimeOffset.Now;
    }

    public async Task<(bool, string)> GetStorageLocationPathAsync(string localPath)
    {
        await _lock.WaitAsync();

        try
        {
            await UpdateIfNecessary();

            foreach (var location in _locations.Values)
            {
                var locationPath = location.Path;

                // The added separator stops "D:\Data" matching "D:\Database\x"; for example
                // "d:\data\a\b.txt" under location "D:\Data" yields "{Id}/a/b.txt".
                if (!locationPath.EndsWith(Path.DirectorySeparatorChar))
                    locationPath += Path.DirectorySeparatorChar;

                if (localPath.StartsWith(locationPath, StringComparison.InvariantCultureIgnoreCase))
                    return (true, $"{location.Id}/" + localPath[locationPath.Length..].Replace('\\', '/'));
            }

            // When no location matches, the result is false with the path unchanged.
            return (false, localPath);
        }
        finally
        {
            _lock.Release();
        }
    }

    #endregion
}
