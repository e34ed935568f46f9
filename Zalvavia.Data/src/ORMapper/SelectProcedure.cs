namespace Zalvavia.Data.ORMapper;

/// <summary>
/// A stored procedure whose result rows are objects of type T, their columns named as the
/// mapped fields.
/// </summary>
public class SelectProcedure<T> : SelectProcedure
{
    public SelectProcedure(string procedureName) : base(typeof(T), procedureName)
    {
    }
}

public class SelectProcedure
{
    private readonly Dictionary<string, object> _parameters = new();

    internal SelectProcedure(Type objectType, string procedureName)
    {
        ObjectType = objectType;
        ProcedureName = procedureName;
    }

    public Type ObjectType { get; }

    public string ProcedureName { get; }

    internal IReadOnlyDictionary<string, object> Parameters => _parameters;

    public void AddParameter(string name, object value)
    {
        _parameters.Add(name, value);
    }
}
