namespace Zalvavia.Data.ORMapper;

/// <summary>
/// A query for objects of type T whose SQL is built once and then run with the values given to
/// the named parameters, in order.
/// </summary>
public class CompiledQuery<T> : CompiledQuery
{
    public CompiledQuery(ObjectQuery<T> objectQuery, params string[] parameterNames) : base(objectQuery, parameterNames)
    {
    }
}

public class CompiledQuery
{
    internal CompiledQuery(ObjectQuery objectQuery, string[] parameterNames)
    {
        Query = objectQuery;
        ParameterNames = parameterNames;
    }

    internal ObjectQuery Query { get; }

    internal string[] ParameterNames { get; }

    /// <summary>
    /// The SQL, built on the first run.
    /// </summary>
    internal string? Sql { get; set; }
}
