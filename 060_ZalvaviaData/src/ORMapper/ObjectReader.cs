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
