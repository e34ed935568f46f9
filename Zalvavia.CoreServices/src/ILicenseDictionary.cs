/*
 * Read-only string lookup of license entries, where the indexer may return null.
 */
using System.Collections;
using System.Collections.Generic;

namespace Zalvavia.CoreServices
{
    public interface ILicenseDictionary
    {
        IEnumerable<string> Keys { get; }
        string? this[string key] { get; }
        bool ContainsKey(string key);
    }
}
