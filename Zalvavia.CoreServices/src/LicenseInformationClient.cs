/*
 * Exposes license information from the CoreServices API as a read-only dictionary. The data is
 * fetched once, on first use of any member, and then served from memory.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading;
using Zalvavia.CoreServices.API.Client.v8;

namespace Zalvavia.CoreServices
{
    public class LicenseInformationClient : ILicenseDictionary
    {
        public const string ServiceName = "CoreServices";
        private readonly Lazy<Dictionary<string, string>> _licenseLazy;

        public LicenseInformationClient(HttpClient httpClient)
        {
            // ExecutionAndPublication lets only one thread run the fetch. If the fetch throws,
            // Lazy keeps that exception and rethrows it on every later access instead of retrying.
            _licenseLazy = new Lazy<Dictionary<string, string>>(() => ReadLicense(new CoreServicesClient(httpClient)), LazyThreadSafetyMode.ExecutionAndPublication);
        }

        private Dictionary<string, string> ReadLicense(ICoreServicesClient client)
        {
            // Copying with OrdinalIgnoreCase makes every lookup through Keys, the indexer and
            // ContainsKey case-insensitive.
            return new Dictionary<string, string>(client.LicenseInfo_GetAsync().Result, StringComparer.OrdinalIgnoreCase);
        }

        public IEnumerable<string> Keys => _licenseLazy.Value.Keys;
        public string? this[string key] => _licenseLazy.Value.TryGetValue(key, out var value) ? value : null;

        public bool ContainsKey(string key)
        {
            return _licenseLazy.Value.ContainsKey(key);
        }
    }
}
