/*
 * Contract for storing string settings per application, optionally scoped by a user id, with
 * whole-set and single-key forms of set, get and delete.
 */
using System.Collections.Generic;

namespace Zalvavia.CoreServices
{
    public interface IUserSettingsStore
    {
        void Set(string application, Dictionary<string, string> settings, int? userId = null);
        void Set(string application, string key, string? value, int? userId = null);
        Dictionary<string, string> Get(string application, int? userId = null);
        string? Get(string application, string key, int? userId = null);
        void Delete(string application, int? userId = null);
        void Delete(string application, string key, int? userId = null);
    }
}
