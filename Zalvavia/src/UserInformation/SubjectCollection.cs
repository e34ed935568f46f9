/*
 * Indexes subjects by id and by case-insensitive name for lookup, and enumerates them from the id
 * index.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;

namespace Zalvavia.UserInformation;

public class SubjectCollection<T> : ISubjectCollection<T>, IEnumerable<T> where T : Subject
{
    private readonly Dictionary<int, T> _byId;
    private readonly Dictionary<string, T> _byName;

    public SubjectCollection(IEnumerable<T> subjects)
    {
        // A null sequence gives an empty collection.
        subjects ??= Enumerable.Empty<T>();
        // ToDictionary throws ArgumentException when two subjects share an id, or names that
        // differ only by case.
        _byId = subjects.ToDictionary(s => s.Id);
        _byName = _byId.Values.ToDictionary(s => s.Name, StringComparer.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Unknown ids and names return null instead of throwing.
    /// </summary>
    public T this[int id] => _byId.TryGetValue(id, out var value) ? value : default(T);

    public T this[string name] => _byName.TryGetValue(name, out var value) ? value : default(T);

    public IEnumerator<T> GetEnumerator()
    {
        return _byId.Values.GetEnumerator();
    }

    IEnumerator IEnumerable.GetEnumerator()
    {
        return GetEnumerator();
    }
}
