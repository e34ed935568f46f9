/*
 * Stores and reads per-application settings through the CoreServices API, optionally scoped by
 * user id, and blocks on every call with Wait or Result. Each method rejects a null application or
 * key with ArgumentNullException before any request is sent. The whole-set forms call the same API
 * operations as the single-key forms but pass a null key.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using Zalvavia.CoreServices.API.Client.v8;

namespace Zalvavia.CoreServices
{
    public class UserSettingsClient : IUserSettingsStore
    {
        private readonly ICoreServicesClient _client;
        
        public const string ServiceName = "CoreServices";

        public UserSettingsClient(HttpClient httpClient)
        {
            _client = new CoreServicesClient(httpClient);
        }

        public void Set(string application, Dictionary<string, string> settings, int? userId = null)
        {
            _client.UserSettings_PutAsync(application ?? throw new ArgumentNullException(nameof(application)), settings ?? throw new ArgumentNullException(nameof(settings)), userId).Wait();
        }

        public void Set(string application, string key, string? value, int? userId = null)
        {
            // Wraps the single pair in a one-entry dictionary so it goes through the same put as a
            // whole set. A null value is allowed and sent as is.
            _client.UserSettings_PutAsync(application ?? throw new ArgumentNullException(nameof(application)), new Dictionary<string, string?> { [key ?? throw new ArgumentNullException(nameof(key))] = value }, userId).Wait();
        }

        public Dictionary<string, string> Get(string application, int? userId = null)
        {
            // The result is copied into a case-insensitive dictionary, so "Theme" and "theme" find
            // the same entry. If the response holds keys that differ only by case, the copy throws
            // ArgumentException.
            return new Dictionary<string, string>(_client.UserSettings_GetAsync(application ?? throw new ArgumentNullException(nameof(application)), null, userId).Result, StringComparer.OrdinalIgnoreCase);
        }

        public string? Get(string application, string key, int? userId = null)
        {
            // The key is sent as a filter and also looked up in the returned dictionary. If it is
            // absent there, the method returns null rather than throwing.
            return _client.UserSettings_GetAsync(application ?? throw new ArgumentNullException(nameof(application)), key ?? throw new ArgumentNullException(nameof(key)), userId)
                .Result.TryGetValue(key, out var value)
                    ? value
                    : null;
        }

        public void Delete(string application, int? userId = null)
        {
            _client.UserSettings_DeleteAsync(application ?? throw new ArgumentNullException(nameof(application)), null, userId).Wait();
        }

        public void Delete(string application, string key, int? userId = null)
        {
            _client.UserSettings_DeleteAsync(application ?? throw new ArgumentNullException(nameof(application)), key ?? throw new ArgumentNullException(nameof(key)), userId).Wait();
        }
    }
}
