/*
 * Maps database rows to instances of a type described by XML-loaded mappings and builds simple SQL
 * for that type. ObjectMapper resolves the entity map once, splitting its table name into schema
 * and table and collecting field and key aliases. The extension methods build bracketed SELECT and
 * DELETE statements from those names and run them through a DbConnector. Each fetched row goes
 * through Map. The generic forms only cast the results of the non-generic ones.
 */
using System.Data;
using System.Data.Common;
using System.Text;
using Zalvavia.Data.ORMapper.Internals;

namespace Zalvavia.Data.ORMapper;

public class ObjectMapper<T> : ObjectMapper
{
    internal ObjectMapper(Mappings mappings) : base(typeof(T), mappings)
    {
    }

    public new T Map(IDataRecord data, string fieldPrefix = "")
    {
        return (T)base.Map(data, fieldPrefix);
    }
}

public class ObjectMapper
{
    private readonly Type _type;
    private readonly EntityMap _entity;

    internal ObjectMapper(Type type, Mappings mappings)
    {
        _type = type;
        _entity = mappings[type];
        // "dbo.Customer" gives schema "dbo" and table "Customer"; "Customer" alone gives an empty
        // schema, which GetTableSql then leaves out.
        var tableParts = _entity.Table.Split('.');
        TableName = tableParts.Last();
        SchemaName = tableParts.Length > 1 ? tableParts.First() : string.Empty;
        FieldNames = _entity.Fields.Select(f => f.FieldAlias).ToArray();
        KeyFieldNames = _entity.KeyFields.Select(f => f.FieldAlias).ToArray();
    }

    public string SchemaName { get; }
    public string TableName { get; }
    public string[] FieldNames { get; }
    public string[] KeyFieldNames { get; }

    public object Map(IDataRecord data, string fieldPrefix = "")
    {
        // The true argument lets a non-public parameterless constructor be used.
        var instance = Activator.CreateInstance(_type, true)!;
        for (var i = 0; i < _entity.FieldCount; ++i)
        {
            var field = _entity[i];
            var nullValue = field.NullValue;
            // With prefix "c_" and alias "Name", the column read is "c_Name".
            var fieldName = fieldPrefix + field.FieldAlias;
            object dataValue;
            try
            {
                dataValue = data[fieldName];
            }
            catch (Exception e) when (e is ArgumentOutOfRangeException or IndexOutOfRangeException)
            {
                dataValue = nullValue;
            }

            if (dataValue == DBNull.Value) dataValue = nullValue;

            Instance.SetField(_entity, instance, field.Member, dataValue!);
        }

        return instance;
    }
}

public static class ObjectMapperExtensions
{
    public static IEnumerable<T> Read<T>(this ObjectMapper<T> mapper, DbConnector connector, string? sqlWhereClause = null,
                                         string? sqlOrderByClause = null, Dictionary<string, object>? parameters = null)
    {
        return ((ObjectMapper)mapper).Read(connector, sqlWhereClause, sqlOrderByClause, parameters)
                     .Cast<T>();
    }

    public static IEnumerable<object> Read(this ObjectMapper mapper, DbConnector connector, string? sqlWhereClause = null,
                                                    string? sqlOrderByClause = null, Dictionary<string, object>? parameters = null)
    {
        var objects = new List<object>();

        var sql = new StringBuilder(mapper.GetSelectSql());
        // The clauses are appended as given, so values should go in through parameters.
        if (!string.IsNullOrWhiteSpace(sqlWhereClause)) sql.Append(" WHERE " + sqlWhereClause);
        if (!string.IsNullOrWhiteSpace(sqlOrderByClause)) sql.Append(" ORDER BY " + sqlOrderByClause);

        var sqlParameters = new List<DbParameter>();
        // Each dictionary key becomes a parameter name with its value; with none, null is passed
        // instead of an empty array.
        if (parameters is not null && parameters.Any())
            sqlParameters.AddRange(parameters.Keys.Select(paramName => connector.CreateParameter(paramName, parameters[paramName])));

        var numObjects = 0L;
        // All rows are mapped into a list before returning, so the reader is disposed and the row
        // count logged before the caller enumerates anything.
        using (var reader = connector.GetDataReader(sql.ToString(), out var uniqueId, sqlParameters.Any() ? sqlParameters.ToArray() : null))
        {
            while (reader.Read())
            {
                objects.Add(mapper.Map(reader));
                ++numObjects;
            }

            DbConnector.LogDataReaderFetched(uniqueId, numObjects);
        }

        return objects;
    }

    public static string GetSelectSql(this ObjectMapper mapper)
    {
        // With fields Id and Name on table dbo.Customer this gives "SELECT [Id], [Name] FROM
        // [dbo].[Customer]".
        var columns = string.Join(", ", mapper.FieldNames.Select(n => $"[{n}]"));
        return "SELECT " + columns + " FROM " + mapper.GetTableSql();
    }

    private static string GetTableSql(this ObjectMapper mapper)
    {
        return !string.IsNullOrWhiteSpace(mapper.SchemaName) ? $"[{mapper.SchemaName}].[{mapper.TableName}]" : $"[{mapper.TableName}]";
    }

    public static T? ReadObject<T>(this ObjectMapper<T> mapper, DbConnector connector, object id)
    {
        return (T?)((ObjectMapper)mapper).ReadObject(connector, id);
    }

    public static object? ReadObject(this ObjectMapper mapper, DbConnector connector, object id)
    {
        // Exactly one key is required; a type with no key field throws here too.
        if (mapper.KeyFieldNames.Length != 1) throw new InvalidOperationException("Multiple key fields are not supported.");

        var fieldAlias = mapper.KeyFieldNames[0];
        object? result = null;

        var sql = new StringBuilder(mapper.GetSelectSql());
        // For key Id the clause is "WHERE [Id] = @p_Id", matching the parameter named "p_Id"
        // below.
        sql.Append($" WHERE [{fieldAlias}] = @p_{fieldAlias}");

        var numObjects = 0L;
        using (var reader = connector.GetDataReader(sql.ToString(), out var uniqueId, connector.CreateParameter("p_" + fieldAlias, id)))
        {
            // Only the first row is mapped, and the logged count is 1 or 0.
            if (reader.Read())
            {
                result = mapper.Map(reader);
                DbConnector.LogDataReaderFetched(uniqueId, ++numObjects);
            }
            else
                DbConnector.LogDataReaderFetched(uniqueId, numObjects);
        }

        return result;
    }

    public static bool DeleteObject(this ObjectMapper mapper, DbConnector connector, object id)
    {
        if (mapper.KeyFieldNames.Length != 1) throw new InvalidOperationException("Multiple key fields are not supported.");

        var fieldAlias = mapper.KeyFieldNames[0];
        var sql = $"DELETE FROM {mapper.GetTableSql()} WHERE [{fieldAlias}] = @p_{fieldAlias}";

        // True when at least one row was deleted.
        return connector.ExecuteCommand(sql, connector.CreateParameter("p_" + fieldAlias, id)) > 0;
    }
}
