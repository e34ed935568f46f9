/*
 * Reads an XML mapping document from a stream into one Mappings instance tied to an SQL dialect,
 * MS SQL by default, and creates ObjectMapper instances over it on request.
 */
using System.Xml;
using Zalvavia.Data.ORMapper.Internals;

namespace Zalvavia.Data.ORMapper;

public class ObjectMappings
{
    private readonly Mappings _mappings;

    public ObjectMappings(Stream mappingStream) : this(mappingStream, DbSqlDialect.Create(DbProvider.MsSql))
    {
    }

    public ObjectMappings(Stream mappingStream, DbSqlDialect dialect)
    {
        Mappings.LoadAssemblies();

        var document = new XmlDocument();
        try
        {
            document.Load(mappingStream);
        }
        finally
        {
            // The stream is closed whether or not loading succeeds, so the caller cannot reuse it.
            mappingStream?.Close();
        }

        _mappings = new Mappings(document, dialect);
    }

    internal Mappings Mappings => _mappings;

    public ObjectMapper<T> GetMapper<T>()
    {
        // A new mapper is built on each call.
        return new ObjectMapper<T>(_mappings);
    }

    public ObjectMapper GetMapper(Type type)
    {
        return new ObjectMapper(type, _mappings);
    }
}
