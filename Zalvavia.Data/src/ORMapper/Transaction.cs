using Zalvavia.Data.ORMapper.Internals;

namespace Zalvavia.Data.ORMapper;

/// <summary>
/// A database transaction of an object space, on a connection of its own. Disposing it without
/// Commit rolls it back.
/// </summary>
public class Transaction : IDisposable
{
    private readonly Context _context;

    internal Transaction(Context context)
    {
        _context = context;
        Connector = new DbConnector(context.ConnectionSettings);
        Connector.BeginTransaction();
    }

    internal DbConnector Connector { get; }

    /// <summary>
    /// Writes the tracked changes of the object, by default with those of its child collections
    /// (see <see cref="PersistDepth"/>); the objects are tracked as unchanged afterwards, deleted
    /// ones no longer. A new object with a database-generated key gets its key.
    /// </summary>
    public void PersistChanges(object entityObject, PersistDepth persistDepth = PersistDepth.ObjectGraph)
    {
        _context.Persist(Connector, entityObject, persistDepth);
    }

    /// <summary>
    /// Deletes the rows of the type's table that the SQL where clause selects.
    /// </summary>
    public int ExecuteDelete(Type entityType, string whereClause)
    {
        return _context.ExecuteDelete(Connector, entityType, whereClause);
    }

    public void Commit()
    {
        Connector.CommitTransaction();
    }

    public void Rollback()
    {
        Connector.RollbackTransaction();
    }

    public void Dispose()
    {
        Connector.Dispose();
    }
}
