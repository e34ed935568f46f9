/*
 * Maps service names, compared case-insensitively, to sets of distinct URIs. Add merges new URIs
 * into any existing set. The indexer demands exactly one URI, while Get returns all of them, or
 * nothing for an unknown name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static System.StringComparer;

namespace Zalvavia.Api.Hosting;

public class ServiceUrls
{
    private readonly Dictionary<string, Uri[]> _urlMap = new(OrdinalIgnoreCase);

    public Uri this[string serviceName]
    {
        get
        {
            // Both an unknown name and a name holding two or more URIs throw KeyNotFoundException.
            if (!_urlMap.TryGetValue(serviceName, out var uriList) || uriList == null || uriList.Length != 1)
                throw new KeyNotFoundException("No or multiple Urls found for service " + serviceName + ".");
            return uriList[0];
        }
    }

    public IEnumerable<Uri> Get(string serviceName)
    {
        return _urlMap.TryGetValue(serviceName, out var uriList)
            ? uriList
            : Enumerable.Empty<Uri>();
    }

    public bool Contains(string serviceName)
    {
        return _urlMap.TryGetValue(serviceName, out var uriList)
            && uriList.Length > 0;
    }

    public void Add(string serviceName, params Uri[] urls)
    {
        // For example, Add("a", u1, u1) stores [u1]. Then Add("A", u2) stores [u1, u2] under the
        // same key, after which this["a"] throws.
        if (!_urlMap.ContainsKey(serviceName))
            _urlMap[serviceName] = urls.Distinct().ToArray();
        else
            _urlMap[serviceName] = _urlMap[serviceName].Concat(urls).Distinct().ToArray();
    }
}
