namespace Zalvavia.PDFiumCore;

/// <summary> Represent a PDF dictionary. </summary>
public class PdfDictionary : PdfObject
{
    /// <inheritdoc />
    public PdfDictionary(PdfDocument document, IntPtr handle) : base(document, handle)
    {
    }

    /// <summary> Get the number of entries in the dictionary. </summary>
    public int GetSize()
    {
        return (int)Library.FPDFDict_GetSize(Handle);
    }

    /// <summary> Get an <see cref="IEnumerable{T}"/>er which provides all the pages contained in the dictionary. </summary>
    public IEnumerable<PdfDictionary> EnumeratePages()
    {
        // Handles already walked are skipped, so a page tree whose Kids point back to an ancestor,
        // or list the same node twice, is visited once and the loop still ends.
        HashSet<IntPtr> visited = new HashSet<IntPtr>();
        Stack<PdfDictionary> pending = new Stack<PdfDictionary>();
        pending.Push(this);

        while (pending.Count > 0)
        {
            PdfDictionary node = pending.Pop();

            if (!visited.Add(node.Handle))
            {
                continue;
            }

            string? type = node.GetStringValue("Type");

            if (string.Equals("Page", type, StringComparison.Ordinal))
            {
                yield return node;
            }

            // A node is checked for both "Page" and "Pages", so a dictionary with no Type, or with
            // any other type, ends its branch without yielding.
            if (string.Equals("Pages", type, StringComparison.Ordinal))
            {
                IEnumerable<PdfDictionary>? kids = node.GetArrayValue("Kids")?.GetDictionaries();

                if (kids != null)
                {
                    List<PdfDictionary> kidList = kids.ToList();

                    // Kids are pushed in reverse so that the stack pops them in array order,
                    // giving pages in document order (Kids [A, B, C] pushes C, B, A and pops A
                    // first).
                    for (int i = kidList.Count - 1; i >= 0; i--)
                    {
                        pending.Push(kidList[i]);
                    }
                }
            }
        }
    }

    /// <summary> Find all page resources. </summary>
    internal IEnumerable<(PdfResourceType type, string key, PdfObject resource)> EnumerateResourcesInternal(PdfResourceType resourceTypes, IList<IntPtr>? seenContainers = null, IList<IntPtr>? seenResources = null, int maxLevel = 300)
    {
        // Recursion stops when the depth budget runs out or this container was already walked;
        // maxLevel drops by one per nested level, so the default of 300 caps the depth at 300
        // dictionaries.
        if (maxLevel <= 0 || (seenContainers?.Contains(Handle) ?? false))
        {
            yield break;
        }

        // The same list is passed down to every nested call, so a container reached by two routes
        // is walked only once across the whole search.
        seenContainers ??= new List<IntPtr>();
        seenContainers.Add(Handle);
        seenResources ??= new List<IntPtr>();

        PdfDictionary? resourcesDictionary = GetDictionaryValue("Resources");

        IEnumerable<(PdfResourceType type, PdfObject? resourceObject)> resourceCategories = resourcesDictionary?.EnumerateValues()
            .Select(t =>
            {
                // A key that does not name a PdfResourceType gets a null value here, and the Where
                // below then drops it, so unknown resource categories are ignored.
                if (!Enum.TryParse(t.key, out PdfResourceType type))
                {
                    return (PdfResourceType.ExtGState, null!);
                }
                return (type, value: t.value?.Resolve());
            })
            .Where(t => t.value != null).Cast<(PdfResourceType type, PdfObject? resourceObject)>() ?? Array.Empty<(PdfResourceType type, PdfObject? resourceObject)>();

        foreach ((PdfResourceType type, PdfObject? resourceObject) in resourceCategories)
        {
            // A category may hold a dictionary of named resources or an array; array elements get
            // an empty key. Any other value yields nothing to walk.
            IEnumerable<(string key, PdfObject? resource)> categoryEntries = resourceObject!.IsDictionary() ? resourceObject.AsDictionary().EnumerateValues() : resourceObject.IsArray() ? resourceObject.AsArray().EnumerateElements().Select(element => (key: string.Empty, value: element)) : Array.Empty<(string key, PdfObject resource)>();

            // A category outside the requested flags is still searched for nested resources below;
            // only its own entries are not returned.
            if (resourceTypes.HasFlag(type))
            {
                foreach ((string key, PdfObject resource) in categoryEntries.Select(t => (key: t.key, resource: t.resource!.Resolve()!)).Where(t => t.resource != null))
                {
                    // The resource list is shared with nested calls, so a font or image used by
                    // several forms or pages is returned once, at its first place found.
                    if (seenResources.Contains(resource.Handle))
                    {
                        continue;
                    }
                    seenResources.Add(resource.Handle);
                    yield return (type, key, resource);
                }
            }

            // Each resource that resolves to a dictionary, or a stream with a dictionary, is
            // searched for its own Resources, which reaches resources nested inside form XObjects
            // and similar objects.
            IEnumerable<PdfDictionary?> subDictionaries = categoryEntries.Select(t => PdfDictionary.ResolveDictionary(t.resource!)).Where(d => d != null).Cast<PdfDictionary>();

            foreach (PdfDictionary? subDictionary in subDictionaries)
            {
                foreach ((PdfResourceType subType, string subKey, PdfObject subResource) in subDictionary?.EnumerateResourcesInternal(resourceTypes, seenContainers, seenResources, maxLevel - 1) ?? Array.Empty<(PdfResourceType type, string key, PdfObject resource)>())
                {
                    yield return (subType, subKey, subResource);
                }
            }
        }
    }

    /// <summary> Find all page resources. </summary>
    public IEnumerable<(PdfResourceType type, string key, PdfObject resource)> EnumerateResources(PdfResourceType resourceTypes, int maxLevel = 300)
    {
        // Both tracking lists start empty, so every public call searches on its own, with no
        // memory of earlier calls.
        return EnumerateResourcesInternal(resourceTypes, null, null, maxLevel);
    }

    /// <summary> Get all keys in this <see cref="PdfDictionary"/>. </summary>
    public IEnumerable<string> GetKeys()
    {
        // GetSize is read again on every step, so the count follows any change made to the
        // dictionary during enumeration.
        for (int i = 0; i < GetSize(); i++)
        {
            yield return GetKeyAt(i);
        }
    }

    /// <summary> Get key at the specified <paramref name="index"/>. </summary>
    public string GetKeyAt(int index)
    {
        return Library.FPDFDict_GetKeyAt(Handle, (uint)index);
    }

    /// <summary> Get the value type of the entry. </summary>
    public PdfObjectType GetValueType(string key)
    {
        return Library.FPDFDict_GetValueType(Handle, key).ToEnum<PdfObjectType>();
    }

    /// <summary> Get the Value of entry. </summary>
    public PdfObject? GetValue(string key)
    {
        IntPtr handle = Library.FPDFDict_GetValue(Handle, key);

        if (handle != IntPtr.Zero)
        {
            return new PdfObject(Document, handle);
        }
        return null;
    }

    /// <summary> Get all values in this <see cref="PdfDictionary"/>. </summary>
    public IEnumerable<(string key, PdfObject? value)> EnumerateValues()
    {
        // Keys whose value the engine cannot return are left out, so this can yield fewer entries
        // than GetSize reports.
        return GetKeys().Select(key => (key, value: GetValue(key))).Where(t => t.value != null).Cast<(string key, PdfObject value)>();
    }

    /// <summary> Get the Value as characture strings. </summary>
    public string GetStringValue(string key)
    {
        return Library.FPDFDict_GetStringValue(Handle, key);
    }

    /// <summary> Get the Value as bytes strings. </summary>
    public string GetByteStringValue(string key)
    {
        return Library.FPDFDict_GetByteStringValue(Handle, key);
    }

    /// <summary> Get the Value as names. </summary>
    public string GetNameValue(string key)
    {
        return Library.FPDFDict_GetNameValue(Handle, key);
    }

    /// <summary> Get the Value as booleans. </summary>
    public bool GetBooleanValue(string key)
    {
        return Library.FPDFDict_GetBooleanValue(Handle, key);
    }

    /// <summary> Get the Value as integers. </summary>
    public int GetIntegerValue(string key)
    {
        return Library.FPDFDict_GetIntegerValue(Handle, key);
    }

    /// <summary> Get the Value as floats. </summary>
    public float GetFloatValue(string key)
    {
        return Library.FPDFDict_GetFloatValue(Handle, key);
    }

    /// <summary> Get the Value as dictionaries. </summary>
    public PdfDictionary? GetDictionaryValue(string key)
    {
        IntPtr handle = Library.FPDFDict_GetDictValue(Handle, key);

        if (handle != IntPtr.Zero)
        {
            return new PdfDictionary(Document, handle);
        }
        return null;
    }

    /// <summary> Get the Value as arrays. </summary>
    public PdfArray? GetArrayValue(string key)
    {
        IntPtr handle = Library.FPDFDict_GetArrayValue(Handle, key);

        if (handle != IntPtr.Zero)
        {
            return new PdfArray(Document, handle);
        }
        return null;
    }

    /// <summary> Get the Value as streams. </summary>
    public PdfStream? GetStreamValue(string key)
    {
        IntPtr handle = Library.FPDFDict_GetStreamValue(Handle, key);

        if (handle != IntPtr.Zero)
        {
            return new PdfStream(Document, handle);
        }
        return null;
    }

    /// <summary>
    /// Check whether this <see cref="PdfDictionary"/> has key <paramref name="key"/>.
    /// </summary>
    public bool HasKey(string key)
    { 
        // A key counts as present when the engine reports any type other than Unknown.
        return GetValueType(key) != PdfObjectType.Unknown;
    }

    /// <summary> Set the Value as arrays. </summary>
    public PdfArray? SetArrayValue(string key, Action<PdfArray>? init = null)
    {
        IntPtr handle = Library.FPDFDict_SetArrayValue(Handle, key);

        PdfArray? value = handle == IntPtr.Zero ? null : new PdfArray(Document, handle);

        if (value != null)
        {
            // init runs only when the engine created the entry, so the callback never gets a null
            // array.
            init?.Invoke(value);
        }

        return value;
    }

    /// <summary> Set the Value as booleans. </summary>
    public bool SetBooleanValue(string key, bool value)
    {
        return Library.FPDFDict_SetBooleanValue(Handle, key, value);
    }

    /// <summary> Set the Value as dictionaries. </summary>
    public PdfDictionary? SetDictionaryValue(string key, Action<PdfDictionary>? init = null)
    {
        IntPtr handle = Library.FPDFDict_SetDictValue(Handle, key);

        PdfDictionary? value = handle == IntPtr.Zero ? null : new PdfDictionary(Document, handle);

        if (value != null)
        {
            // As with arrays, init is skipped when the engine returns no handle, and the method
            // then returns null.
            init?.Invoke(value);
        }

        return value;
    }

    /// <summary> Set the Value as floats. </summary>
    public bool SetFloatValue(string key, float value)
    {
        return Library.FPDFDict_SetFloatValue(Handle, key, value);
    }

    /// <summary> Set the Value as integers. </summary>
    public bool SetIntegerValue(string key, int value)
    {
        return Library.FPDFDict_SetIntegerValue(Handle, key, value);
    }

    /// <summary> Set the Value as names. </summary>
    public bool SetNameValue(string key, string value)
    {
        return Library.FPDFDict_SetNameValue(Handle, key, value);
    }

    /// <summary> Set the Value as nulls. </summary>
    public bool SetNullValue(string key)
    {
        return Library.FPDFDict_SetNullValue(Handle, key);
    }

    /// <summary>
    /// Set reference entry in this dictionary.
    /// <paramref name="key"/> to be the key of the entry. <paramref name="value"/> the object to reference, which must belong to the same document. Can not be <c>null</c>.
    /// </summary>
    public bool SetReferenceValue(string key, PdfObject value)
    {
        // A reference can only point to an object in the same document, because the engine
        // resolves it through this document's handle.
        if (Document.Handle != value.Document.Handle)
        {
            throw new ArgumentException("Invalid reference");
        }
        return Library.FPDFDict_SetIndirectValue(Handle, key, Document.Handle, value.Handle);
    }

    /// <summary> Set the Value as strings. </summary>
    public bool SetStringValue(string key, string value)
    {
        return Library.FPDFDict_SetStringValue(Handle, key, value);
    }

    /// <summary> Delete an entry by <paramref name="key"/> from this <see cref="PdfDictionary"/>. </summary>
    public bool DeleteValue(string key)
    {
        return Library.FPDFDict_DeleteValue(Handle, key);
    }

    /// <summary>
    /// Resolves references, then returns the dictionary itself or a stream's dictionary; any other
    /// object type gives null.
    /// </summary>
    internal static PdfDictionary? ResolveDictionary(PdfObject resourceObject)
    {
        PdfObject? resolvedObject = resourceObject.Resolve();
        if (resolvedObject == null)
        {
            return null;
        }

        if (resolvedObject.IsDictionary())
        {
            return resolvedObject.AsDictionary();
        }

        if (resolvedObject.IsStream())
        {
            return resolvedObject.AsStream().GetDictionary();
        }

        return null;
    }
}
