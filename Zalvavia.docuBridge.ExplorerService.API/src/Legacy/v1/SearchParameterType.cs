/*
 * Describes one search parameter by key, alias, input mask, operator and mandatory flag; it counts
 * as multi-value exactly when its operator is In or NotIn.
 */
namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    public class SearchParameterType
    {
        public string? Key { get; set; }

        public SearchAttributeConditionOperator Operator { get; set; }

        public string? Alias { get; set; }

        public string? InputMask { get; set; }

        public bool IsMandatory { get; set; }

        public bool IsMultiValue => Operator is SearchAttributeConditionOperator.In or SearchAttributeConditionOperator.NotIn;
    }
}
