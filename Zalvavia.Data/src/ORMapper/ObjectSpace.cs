using System.Collections.ObjectModel;
using System.Configuration;
using Zalvavia.Data.ORMapper.Internals;

namespace Zalvavia.Data.ORMapper;

/// <summary>
/// Reads mapped objects from the database and writes the changes of the objects it tracks. The
/// mappings come from a mappings XML document (see <see cref="Mappings"/> for its format).
/// Changes are written in transactions: track the objects with the state to persist them in
/// (<see cref="StartTracking(object, InitialState)"/>, <see cref="MarkForDeletion(object)"/>),
/// then persist them with <see cref="BeginTransaction"/>.
/// </summary>
public class ObjectSpace : IDisposable
{
    private readonly Context _context;

    /// <param name="mappingStream">The mappings XML; the stream is closed.</param>
    /// <param name="connectionString">The database; its provider name picks the SQL dialect.</param>
    /// <param name="sessionMinutes">How long objects read stay in the space, so that GetObject hands
    /// them out again without reading; 0 keeps none.</param>
    /// <param name="cleanupMinutes">How often the objects kept longer are let go.</param>
    public ObjectSpace(Stream mappingStream, ConnectionStringSettings connectionString, int sessionMinutes, int cleanupMinutes)
    {
        var mappings = new ObjectMappings(mappingStream, DbSqlDialect.Create(connectionString.Provider())).Mappings;
        _context = new Context(mappings, connectionString, new QueryHelper(mappings), sessionMinutes, cleanupMinutes);
    }

    private ObjectSpace(Context context)
    {
        _context = context;
    }

    public QueryHelper QueryHelper => _context.QueryHelper;

    /// <summary>
    /// A new object space on the same mappings and database that tracks objects of its own; dispose
    /// it after use.
    /// </summary>
    public ObjectSpace IsolatedContext => new(_context.Isolate());

    /// <summary>
    /// The object with the key (an array of values for a composite key) with its child
    /// collections, or null.
    /// </summary>
    public T GetObject<T>(object objectKey)
    {
        return (T)_context.GetObject(typeof(T), objectKey)!;
    }

    /// <summary>
    /// The objects the SQL where clause selects, with their child collections.
    /// </summary>
    public Collection<T> GetCollection<T>(string whereClause)
    {
        return GetCollection(new ObjectQuery<T>(whereClause, string.Empty));
    }

    public Collection<T> GetCollection<T>(ObjectQuery<T> objectQuery)
    {
        return new Collection<T>(_context.GetCollection(objectQuery).Cast<T>().ToList());
    }

    /// <summary>
    /// Tracks the object to persist it as inserted (new), updated (an existing row) or unchanged.
    /// </summary>
    public void StartTracking(object entityObject, InitialState initialState = InitialState.Inserted)
    {
        _context.StartTracking(entityObject, initialState);
    }

    public void StartTracking(object[] entityObjects, InitialState initialState)
    {
        foreach (var entityObject in entityObjects) _context.StartTracking(entityObject, initialState);
    }

    /// <summary>
    /// Marks a tracked object to be deleted when it is persisted.
    /// </summary>
    public void MarkForDeletion(object entityObject)
    {
        _context.MarkForDeletion(entityObject);
    }

    public void MarkForDeletion(object[] entityObjects)
    {
        foreach (var entityObject in entityObjects) _context.MarkForDeletion(entityObject);
    }

    public Transaction BeginTransaction()
    {
        return new Transaction(_context);
    }

    /// <summary>
    /// The connector of the transaction, or without one the space's connector for reading.
    /// </summary>
    public DbConnector GetConnector(Transaction? transaction)
    {
        return transaction?.Connector ?? _context.Connector;
    }

    public void Dispose()
    {
        _context.Dispose();
    }
}
