using System.Collections.Concurrent;
using System.Reflection;

namespace Zalvavia.Configuration;

/// <summary>
/// Config objects are cached per name, case-insensitively. Every setter calls EnsureDetached, so
/// settings are fixed once Attach has run.
/// </summary>
public class StreamConfigSource : IConfigSource
{
    private readonly ConcurrentDictionary<string, object> _cache = new(StringComparer.OrdinalIgnoreCase);
    private FileNotFoundAction _fileNotFoundAction;
    private string _qualifiedTypeName;
    private readonly Lazy<Type> _typeLazy;
    private bool _shareInstance = true;
    private string _sourceFileName;
    private bool _autoRefresh = true;
    private readonly Lazy<Func<Stream, string, object>> _deserializerLazy;

    /// <summary>
    /// Initializes a new instance of the StreamConfigSource class.
    /// </summary>
    public StreamConfigSource()
    {
        // Resolved on first use, and throws there if the type cannot be loaded. OnAttach checks
        // only that the name is non-empty and has an assembly part.
        _typeLazy = new Lazy<Type>(() => Type.GetType(QualifiedTypeName, true), true);
        // Built on first read. It is null when the type has no matching Parse overload.
        _deserializerLazy = new Lazy<Func<Stream, string, object>>(GetParseMethod<Stream>);
    }

    /// <summary>
    /// Gets the container the config source is attached to.
    /// </summary>
    protected IConfigContainer Container { get; private set; }

    /// <summary>
    /// Gets/sets the action to be taken in case the config file is not found.
    /// </summary>
    public FileNotFoundAction FileNotFoundAction
    {
        get => _fileNotFoundAction;
        set
        {
            EnsureDetached();
            _fileNotFoundAction = value;
        }
    }

    /// <summary>
    /// Gets/sets the assembly qualified name of the config type.
    /// A config type needs to have a static Parse method.
    /// </summary>
    public string QualifiedTypeName
    {
        get => _qualifiedTypeName;
        set
        {
            EnsureDetached();
            _qualifiedTypeName = value;
        }
    }

    /// <summary>
    /// Gets the type name without the assembly.
    /// </summary>
    public string TypeName
    {
        get
        {
            // OnAttach guarantees a comma. For example, "A.B.Config, A.B" gives "A.B.Config".
            var index = QualifiedTypeName.IndexOf(',');
            return QualifiedTypeName.Substring(0, index).Trim();
        }
    }

    /// <summary>
    /// Occurs when the cache was cleared.
    /// </summary>
    public event EventHandler<ConfigSourceChangedEventArgs> Changed;

    /// <summary>
    /// Gets the type of the config objects.
    /// </summary>
    public Type Type => _typeLazy.Value;

    /// <summary>
    /// Gets/sets a value indicating whether the loaded config object is shared among all callers requesting the object.
    /// If set to false a deep copy of the object is returned to the caller. It is therefore not possible to share
    /// changes to the object between two callers.
    /// </summary>
    public bool ShareInstance
    {
        get => _shareInstance;
        set
        {
            EnsureDetached();
            _shareInstance = value;
        }
    }

    /// <summary>
    /// Gets/sets the file name.
    /// The format needs to match the wild card format accepted by the platform which is being run on.
    /// * is the recommedned wild card to use on all platforms.
    /// </summary>
    public string SourceFileName
    {
        get => _sourceFileName;
        set
        {
            EnsureDetached();
            _sourceFileName = ConfigFileSystemBase.NormalizePath(value);
        }
    }

    public bool AutoRefresh
    {
        get => _autoRefresh;
        set
        {
            EnsureDetached();
            _autoRefresh = value;
        }
    }

    private Func<Stream, string, object> Deserialize => _deserializerLazy.Value;

    /// <summary>
    /// When the source is attached to a container this method is called.
    /// </summary>
    /// <param name="container">The container the source is attached to</param>
    public void Attach(IConfigContainer container)
    {
        // Container must be set before OnAttach, because the setters use it to detect attachment.
        Container = container ?? throw new ArgumentNullException("container");

        OnAttach();

        // Only auto-refreshing sources listen for changes. Otherwise cached objects stay until
        // ClearCache is called.
        if (AutoRefresh)
        {
            Container.FileSystem.FilesChanged += OnFilesChanged;
        }
    }

    /// <summary>
    /// This method is called when the source is attached to a container.
    /// Derived classes may override this method. 
    /// </summary>
    protected virtual void OnAttach()
    {
        // check required properties
        if (string.IsNullOrEmpty(QualifiedTypeName))
        {
            throw new ArgumentException("The QualifiedTypeName may not be null or empty.", "QualifiedTypeName");
        }

        if (QualifiedTypeName.IndexOf(',') < 0)
        {
            throw new ArgumentException("The QualifiedTypeName needs to include the assembly name.", "QualifiedTypeName");
        }

        if (string.IsNullOrEmpty(SourceFileName))
        {
            throw new ArgumentException("SourceFileName must not be null or empty", "SourceFileName");
        }

        // Wildcards are allowed in the file part only. Find passes the directory part as a plain
        // folder.
        var path = Path.GetDirectoryName(SourceFileName);
        if (path.IndexOf('*') != -1 || path.IndexOf('?') != -1)
        {
            throw new ArgumentException("The directory part of SourceFileName may not contain '*' or '?' placeholders.", "SourceFileName");
        }

        var fileName = Path.GetFileName(SourceFileName);
        // Two stars split into three parts. For example, "a*b*c" gives { "a", "b", "c" }.
        if (fileName.Split('*').Length > 2)
        {
            throw new ArgumentException("SourceFileName may not contain more than one '*' placeholder.", "SourceFileName");
        }

        // Stars are removed first because '*' counts as an invalid file name character on some
        // platforms.
        if (fileName.Replace("*", "").Intersect(Path.GetInvalidFileNameChars()).Any())
        {
            throw new ArgumentException("SourceFileName may contains invalid characters.", "SourceFileName");
        }
    }

    /// <summary>
    /// Retrieves a config object by its name.
    /// In case ShareInstance is set to true the cache is checked to see if an instance has been loaded already.
    /// If the cached value is found it is returned, otherwise the object is read from the stream and put into the cache.
    /// </summary>
    /// <param name="name">
    /// The name of the config.
    /// The name may be an empty string or null if SourceFileName does not contain a star.
    /// </param>
    /// <returns>The associated config object.</returns>
    public object Get(string name)
    {
        EnsureAttached();

        // A null name shares the empty-string key. Null results from ReturnNull and CreateDefault
        // instances are cached too, so a missing file is not looked up again until the cache is
        // cleared. If TryRead throws, nothing is cached. Under concurrent first access the factory
        // may run more than once.
        var instance = _cache.GetOrAdd(name ?? string.Empty, TryRead);

        // The cached instance itself is never handed out. A new clone is made on every call.
        if (instance != null && !ShareInstance)
        {
            instance = Clone(instance);
        }

        return instance;
    }

    /// <summary>
    /// A missing file is handled here, before any retrying in Read.
    /// </summary>
    private object TryRead(string name)
    {
        if (Container.FileSystem.FileExists(GetFileName(name)))
        {
            return Read(name);
        }

        switch (FileNotFoundAction)
        {
            case FileNotFoundAction.ReturnNull:
            case FileNotFoundAction.ReportNothing: return null;

            case FileNotFoundAction.CreateDefault:
            case FileNotFoundAction.None: return Activator.CreateInstance(Type);

            case FileNotFoundAction.SaveDefaultFile:
                var instance = Activator.CreateInstance(Type);
                Write(instance, name);
                return instance;

            // ThrowException, or any value not listed above, ends here.
            default: throw new FileNotFoundException("Source file for '" + TypeName + "' not found.", GetFileName(name));
        }
    }

    /// <summary>
    /// This method is not supported, config files cannot be written.
    /// </summary>
    /// <param name="obj">The object to write.</param>
    /// <param name="name">The name of the object to write.</param>
    public virtual void Write(object obj, string name)
    {
        EnsureAttached();
        throw new NotSupportedException();
    }

    private object Clone(object instance)
    {
        // Required only when ShareInstance is false.
        var cloneable = instance as ICloneable;
        if (cloneable == null)
        {
            throw new Exception("Config objects need to implement ICloneable in order to be cacheable and not shareable at the same time.");
        }

        return cloneable.Clone();
    }

    /// <summary>
    /// Finds all config names that are managed by this source.
    /// </summary>
    /// <returns>The names.</returns>
    public IEnumerable<string> Find()
    {
        EnsureAttached();

        foreach (var file in Container.FileSystem.FindFiles(Path.GetDirectoryName(SourceFileName), Path.GetFileName(SourceFileName), recursive: false))
        {
            if (IsMatchingName(SourceFileName, file, out var name))
            {
                yield return name;
            }
        }
    }

    /// <summary>
    /// Reads a config object of the given name from the source.
    /// </summary>
    /// <param name="name">The name of the config.</param>
    /// <returns>Config</returns>
    public object Read(string name)
    {
        EnsureAttached();

        try
        {
            const int length = 5; 

            // IOExceptions can happen if:
            // the reader encounters something wrong while accessing the file.
            // the file has been deleted.
            // the underlying source cfs is updated by a different process.
            // In any case, we retry for some time, then we throw the encountered exception.

            var lastException = new Exception();
            // Up to 5 attempts, with waits of 100, 200, 400 and 800 ms before attempts 2 to 5,
            // about 1.5 s in total.
            for (int i = 0; i < length; i++)
            {
                if (i > 0)
                {
                    // exponential backoff
                    Thread.Sleep(50 * (1 << i));
                }

                try
                {
                    return ReadCore(name);
                }
                catch (Exception ex) when (ex is FileNotFoundException or DirectoryNotFoundException or DriveNotFoundException)
                {
                    // instant fail
                    throw;
                }
                catch (IOException ex)
                {
                    lastException = ex;
                }
            }

            // Reached only after five IOExceptions, so this is always the last one. Non-IO
            // failures, such as parse errors, are not retried.
            throw lastException;
        }
        catch (Exception ex)
        {
            // Every failure, including the not-found cases above, is wrapped with the type and
            // file name. The original exception is kept as the inner one.
            throw new Exception($"Failed to deserialize '{TypeName}' from '{GetFileName(name)}'.", ex);
        }
    }

    protected virtual object ReadCore(string name)
    {
        // The stream is disposed once Deserialize returns, so a parser must not keep it.
        using var stream = Container.FileSystem.OpenStream(GetFileName(name));
        return Deserialize.Invoke(stream, name);
    }

    /// <summary>
    /// Clears the cache in its entirety or removes a specific object from the cache.
    /// If all config objects are cleared all registered listeners are notified.
    /// </summary>
    /// <param name="name">The name of the config to be removed, or null if all cached configs are to be cleared</param>
    public void ClearCache(string name)
    {
        // Null or empty clears everything and raises Changed with a null name. A named clear
        // raises Changed even if nothing was cached under that name.
        if (string.IsNullOrEmpty(name))
        {
            _cache.Clear();

            Changed?.Invoke(this, new ConfigSourceChangedEventArgs(null));
        }
        else
        {
            object value;
            _cache.TryRemove(name, out value);

            Changed?.Invoke(this, new ConfigSourceChangedEventArgs(name));
        }
    }

    /// <summary>
    /// Ensures the source is not attached to a config container.
    /// </summary>
    protected void EnsureDetached()
    {
        if (Container != null)
        {
            throw new InvalidOperationException("Property cannot be changed after attaching the source to the container.");
        }
    }

    /// <summary>
    /// Ensures the source is attached to a container.
    /// </summary>
    protected void EnsureAttached()
    {
        if (Container == null)
        {
            throw new InvalidOperationException("The source needs to be attached to a container.");
        }
    }

    /// <summary>
    /// Gets a parse method with the given name.
    /// The method needs to static and take T as sole argument or with the container to support stream and image parsers.
    /// </summary>
    /// <typeparam name="T">The type of the sole argument.</typeparam>
    /// <returns>The method info or null if the method was not found.</returns>
    protected Func<T, string, object> GetParseMethod<T>() => GetParseMethod<T>("Parse");

    /// <summary>
    /// Gets a parse method with the given name.
    /// The method needs to static and take T as sole argument or with the container to support stream and image parsers.
    /// </summary>
    /// <typeparam name="T">The type of the sole argument.</typeparam>
    /// <param name="methodName">The name of the parse method.</param>
    /// <returns>The method info or null if the method was not found.</returns>
    protected Func<T, string, object> GetParseMethod<T>(string methodName)
    {
        // Overloads are tried from richest to simplest: (T, string, container), (T, string), (T,
        // container), (T). The first one found wins.
        MethodInfo method = Type.GetMethod(methodName, [typeof(T), typeof(string), typeof(IConfigContainer)]);
        if (IsValidParseMethod(method))
        {
            // Container is read when the parser is invoked, not when the delegate is built.
            return (data, name) => method.Invoke(null, [data, name, Container]);
        }

        method = Type.GetMethod(methodName, [typeof(T), typeof(string)]);
        if (IsValidParseMethod(method))
        {
            return (data, name) => method.Invoke(null, [data, name]);
        }

        method = Type.GetMethod(methodName, [typeof(T), typeof(IConfigContainer)]);
        if (IsValidParseMethod(method))
        {
            return (data, name) => method.Invoke(null, [data, Container]);
        }

        method = Type.GetMethod(methodName, [typeof(T)]);
        if (IsValidParseMethod(method))
        {
            return (data, name) => method.Invoke(null, [data]);
        }

        return null;
    }

    /// <summary>
    /// A method that is found but invalid throws here instead of falling through to the next
    /// overload.
    /// </summary>
    private bool IsValidParseMethod(MethodInfo method)
    {
        if (method == null)
        {
            return false;
        }

        if ((method.Attributes & MethodAttributes.Static) == 0)
        {
            throw new InvalidOperationException(string.Format("{0}() method of type '{1}' must be static but it is not.", method.Name, QualifiedTypeName));
        }

        // The Parse return type must be the config type or derived from it.
        if (!Type.IsAssignableFrom(method.ReturnType))
        {
            throw new InvalidOperationException(string.Format("The type '{1}' is not assignable from the return type of the {0}() method.", method.Name, QualifiedTypeName));
        }

        return true;
    }

    private void OnFilesChanged(object sender, FileChangesEventArgs eventArgs)
    {
        // Each matching changed file evicts only its own name, and Changed is raised once per
        // file.
        foreach (var file in eventArgs.Files)
        {
            if (IsMatchingName(SourceFileName, file, out var name))
            {
                ClearCache(name);
            }
        }
    }

    /// <summary>
    /// Checks if an actual file name matches a given wild card expression.
    /// </summary>
    /// <param name="expected">The file name, may contain a platform specific wild card character ('*').</param>
    /// <param name="actual">The file name to match.</param>
    /// <param name="name">The part of the actual file name that was matched or null.</param>
    /// <returns>True if actual matches the wild card expression.</returns>
    public static bool IsMatchingName(string expected, string actual, out string name)
    {
        name = null;

        int index = expected.IndexOf('*');
        if (index >= 0)
        {
            if (actual.StartsWith(expected.Substring(0, index), StringComparison.OrdinalIgnoreCase) && actual.EndsWith(expected.Substring(index + 1), StringComparison.OrdinalIgnoreCase))
            {
                name = actual.Substring(index, actual.Length - (expected.Length - 1));
                return true;
            }

            return false;
        }

        // Without a star, nothing is extracted and name stays null.
        return actual.Equals(expected, StringComparison.OrdinalIgnoreCase);
    }

    protected string GetFileName(string name)
    {
        if (SourceFileName.IndexOf("*", StringComparison.OrdinalIgnoreCase) >= 0)
        {
            return SourceFileName.Replace("*", name ?? string.Empty);
        }
        return SourceFileName;
    }
}
