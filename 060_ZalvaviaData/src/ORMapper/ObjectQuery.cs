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
