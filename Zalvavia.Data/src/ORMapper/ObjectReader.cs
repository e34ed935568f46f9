using Zalvavia.Data.ORMapper.Internals;

namespace Zalvavia.Data.ORMapper;

public class ObjectReader<T> : ObjectReader
{
    internal ObjectReader(Context context, ObjectQuery<T> objectQuery, bool firstLevel) : base(context, objectQuery, firstLevel)
    {
    }

    internal ObjectReader(Context context, CompiledQuery<T> query, bool firstLevel, object[] parameters) : base(context, query, firstLevel, parameters)
    {
    }

    internal ObjectReader(Context context, SelectProcedure<T> selectProcedure, bool firstLevel) : base(context, selectProcedure, firstLevel)
    {
    }

    /// <summary>
    /// Hides the untyped Current and casts its result to T.
    /// </summary>
    public new T Current()
    {
        return (T)base.Current();
    }
}

/// <summary>
/// Runs a query, a compiled query or a select procedure and steps through the objects its rows
/// map to. The rows are read completely when the reader is made, so its connection is free again
/// at once. A first-level reader also fills the child relations of the objects it read (which
/// readers of the same kind do for their own children in turn).
/// </summary>
public class ObjectReader
{
    private readonly List<object> _objects;
    private int _index = -1;

    internal ObjectReader(Context context, ObjectQuery objectQuery, bool firstLevel)
        : this(context, objectQuery.ObjectType, firstLevel, context.GetCommands(objectQuery.ObjectType).Select(objectQuery), objectQuery.Parameters)
    {
    }

    internal ObjectReader(Context context, CompiledQuery query, bool firstLevel, object[] parameters)
        : this(context, query.Query.ObjectType, firstLevel, query.Sql ??= context.GetCommands(query.Query.ObjectType).Select(query.Query),
               query.ParameterNames.Zip(parameters, (name, value) => new KeyValuePair<string, object>(name, value)))
    {
    }

    internal ObjectReader(Context context, SelectProcedure selectProcedure, bool firstLevel)
        : this(context, selectProcedure.ObjectType, firstLevel, selectProcedure.ProcedureName, selectProcedure.Parameters)
    {
    }

    private ObjectReader(Context context, Type objectType, bool firstLevel, string sql, IEnumerable<KeyValuePair<string, object>> parameters)
    {
        _objects = context.Read(objectType, sql, parameters);
        if (firstLevel) context.LoadRelations(objectType, _objects);
    }

    /// <summary>
    /// Moves to the next object; false after the last one.
    /// </summary>
    public bool Read()
    {
        return ++_index < _objects.Count;
    }

    public object Current()
    {
        return _objects[_index];
    }
}
