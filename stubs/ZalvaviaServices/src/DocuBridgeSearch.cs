// Part of the stand-in for the docuBridge server (see StandInServer): evaluating the criteria of an
// Explore search.
using System.Globalization;
using Zalvavia.docuBridge.ExplorerService.API.Legacy.v1;

namespace Zalvavia.StandIn.Services;

/// <summary>
/// Matches a search condition against one row of the document tree (a document, one of its
/// versions, one of that version's objects): an attribute's values are those the three items give
/// for its key.
/// </summary>
public static class DocuBridgeSearch
{
    public static bool Matches(SearchCondition condition, params DVOBaseDTO[] row) => condition switch
    {
        null => true,
        SearchConditionGroup group => group.Operator == SearchConditionGroupOperator.And
            ? group.Conditions.All(c => Matches(c, row))
            : group.Conditions.Any(c => Matches(c, row)),
        SearchAttributeCondition attribute => Matches(attribute, row.Where(item => item != null).SelectMany(item => item.GetAttribute(attribute.Key)).Select(Text).ToArray()),
        _ => throw new ServiceError(400, $"Search condition '{condition.GetType().Name}' is not supported.")
    };

    private static bool Matches(SearchAttributeCondition condition, string[] values)
    {
        var wanted = condition.Values.Select(Text).ToArray();
        return condition.Operator switch
        {
            SearchAttributeConditionOperator.IsEmpty => values.Length == 0,
            SearchAttributeConditionOperator.NotEqual or SearchAttributeConditionOperator.NotIn => !values.Any(v => wanted.Any(w => Compare(v, w) == 0)),
            SearchAttributeConditionOperator.Greater => values.Any(v => Compare(v, wanted[0]) > 0),
            SearchAttributeConditionOperator.GreaterOrEqual => values.Any(v => Compare(v, wanted[0]) >= 0),
            SearchAttributeConditionOperator.Less => values.Any(v => Compare(v, wanted[0]) < 0),
            SearchAttributeConditionOperator.LessOrEqual => values.Any(v => Compare(v, wanted[0]) <= 0),
            _ => values.Any(v => wanted.Any(w => Compare(v, w) == 0))
        };
    }

    /// <summary>Numbers compare as numbers, everything else as text ignoring case.</summary>
    private static int Compare(string value, string wanted) =>
        double.TryParse(value, NumberStyles.Float, CultureInfo.InvariantCulture, out var a) && double.TryParse(wanted, NumberStyles.Float, CultureInfo.InvariantCulture, out var b)
            ? a.CompareTo(b)
            : string.Compare(value, wanted, StringComparison.OrdinalIgnoreCase);

    public static string Text(object value) => value switch
    {
        DateTime date => date.ToString("o", CultureInfo.InvariantCulture),
        _ => Convert.ToString(value, CultureInfo.InvariantCulture)
    };
}
