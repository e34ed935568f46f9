namespace Zalvavia.Data.ORMapper;

/// <summary>
/// Typed form that passes typeof(T) to the base query. The overloads differ only in which paging
/// and count options they forward.
/// </summary>
[Serializable]
public class ObjectQuery<T> : ObjectQuery
{
    public ObjectQuery(string whereClause, string sortClause) : base(typeof(T), whereClause, sortClause)
    {
    }

    /// <summary>
    /// Internal overload that also forwards a many-side table name.
    /// </summary>
    internal ObjectQuery(string whereClause, string sortClause, string manyTable) : base(typeof(T), whereClause, sortClause, manyTable)
    {
    }

    public ObjectQuery(string whereClause, string sortClause, int pageSize, int pageIndex) : base(typeof(T), whereClause, sortClause, pageSize, pageIndex)
    {
    }

    public ObjectQuery(string whereClause, string sortClause, int pageSize, int pageIndex, bool skipCounts) : base(typeof(T), whereClause, sortClause, pageSize, pageIndex, skipCounts)
    {
    }

    public ObjectQuery(ObjectQuery<T> other, string whereClause, string sortClause) : base(other, whereClause, sortClause)
    {
    }
}

/// <summary>
/// A query for objects of one mapped type: a where clause and a sort clause in SQL (field names as
/// <see cref="QueryHelper.GetFieldName"/> gives them, values as named parameters added with
/// <see cref="AddParameter"/>), optionally one page of the result.
/// </summary>
[Serializable]
public class ObjectQuery
{
    private readonly Dictionary<string, object> _parameters = new();

    public ObjectQuery(Type objectType, string whereClause, string sortClause) : this(objectType, whereClause, sortClause, 0, 0)
    {
    }

    internal ObjectQuery(Type objectType, string whereClause, string sortClause, string manyTable) : this(objectType, whereClause, sortClause)
    {
        ManyTable = manyTable;
    }

    public ObjectQuery(Type objectType, string whereClause, string sortClause, int pageSize, int pageIndex) : this(objectType, whereClause, sortClause, pageSize, pageIndex, false)
    {
    }

    public ObjectQuery(Type objectType, string whereClause, string sortClause, int pageSize, int pageIndex, bool skipCounts)
    {
        ObjectType = objectType;
        WhereClause = whereClause ?? string.Empty;
        SortClause = sortClause ?? string.Empty;
        PageSize = pageSize;
        PageIndex = pageIndex;
        SkipCounts = skipCounts;
    }

    /// <summary>
    /// The other query with new clauses: same type, paging, many-side table and parameters.
    /// </summary>
    public ObjectQuery(ObjectQuery other, string whereClause, string sortClause)
        : this(other.ObjectType, whereClause, sortClause, other.PageSize, other.PageIndex, other.SkipCounts)
    {
        ManyTable = other.ManyTable;
        foreach (var parameter in other._parameters) _parameters[parameter.Key] = parameter.Value;
    }

    public Type ObjectType { get; }

    public string WhereClause { get; }

    public string SortClause { get; }

    /// <summary>
    /// Objects per page; 0 or less reads all objects.
    /// </summary>
    public int PageSize { get; }

    /// <summary>
    /// The page to read, counted from 1.
    /// </summary>
    public int PageIndex { get; }

    /// <summary>
    /// Whether a paged read leaves out counting all objects.
    /// </summary>
    public bool SkipCounts { get; }

    internal string? ManyTable { get; }

    internal IReadOnlyDictionary<string, object> Parameters => _parameters;

    /// <summary>
    /// Adds a value for the parameter the clauses name, e.g. "@p_Code_0".
    /// </summary>
    public void AddParameter(string name, object value)
    {
        _parameters.Add(name, value);
    }
}
