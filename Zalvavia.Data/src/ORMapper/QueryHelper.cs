using System.Collections.Concurrent;
using System.Text.RegularExpressions;
using Zalvavia.Data.ORMapper.Internals;

namespace Zalvavia.Data.ORMapper;

/// <summary>
/// Writes the parts of where clauses for mapped members: "Class.Member" names the member Member
/// of the mapped class Class.
/// </summary>
public class QueryHelper
{
    private static readonly Regex ExpressionParameter = new(@"@qh_\d+\b");
    private readonly Mappings _mappings;
    // The values of the expressions written so far, under the parameter names the expressions use.
    private readonly ConcurrentDictionary<string, object> _values = new();
    private int _count;

    internal QueryHelper(Mappings mappings)
    {
        _mappings = mappings;
    }

    /// <summary>
    /// "Book.Title" gives the column of Title in the table of Book, e.g. "[LIB].[BOOK].[sTitle]".
    /// </summary>
    public string GetFieldName(string entityMember)
    {
        var (entity, field) = Find(entityMember);
        return Commands.GetDelimited(entity.Table) + "." + Commands.GetDelimited(field.Field);
    }

    /// <summary>
    /// A comparison of the member with the value, e.g. "[LIB].[BOOK].[sTitle] = @qh_3": the value
    /// goes in as a parameter that the object space adds to each statement using the expression.
    /// IsNull and IsNotNull ignore the value.
    /// </summary>
    public string GetExpression(string entityMember, object value, ComparisonOperators comparison)
    {
        var fieldName = GetFieldName(entityMember);
        switch (comparison)
        {
            case ComparisonOperators.IsNull: return fieldName + " IS NULL";
            case ComparisonOperators.IsNotNull: return fieldName + " IS NOT NULL";
        }

        var parameterName = "@qh_" + Interlocked.Increment(ref _count);
        _values[parameterName] = value;
        var op = comparison switch
        {
            ComparisonOperators.Equals => "=",
            ComparisonOperators.GreaterThan => ">",
            ComparisonOperators.GreaterThanEqual => ">=",
            ComparisonOperators.LessThan => "<",
            ComparisonOperators.LessThanEqual => "<=",
            ComparisonOperators.Like => "LIKE",
            _ => "<>"
        };
        return $"{fieldName} {op} {parameterName}";
    }

    /// <summary>
    /// The parameters of the expressions that the statement uses.
    /// </summary>
    internal IEnumerable<KeyValuePair<string, object>> GetParameters(string sql)
    {
        return ExpressionParameter.Matches(sql).Select(m => m.Value).Distinct()
            .Where(_values.ContainsKey).Select(name => new KeyValuePair<string, object>(name, _values[name]));
    }

    private (EntityMap entity, FieldMap field) Find(string entityMember)
    {
        var dot = entityMember.LastIndexOf('.');
        var className = entityMember.Substring(0, dot);
        var entity = _mappings.Entities.FirstOrDefault(e => e.EntityType.Name == className || e.EntityType.FullName == className)
                     ?? throw new ArgumentException($"'{className}' is not a mapped class.", nameof(entityMember));
        return (entity, entity.FieldOf(entityMember.Substring(dot + 1)));
    }
}
