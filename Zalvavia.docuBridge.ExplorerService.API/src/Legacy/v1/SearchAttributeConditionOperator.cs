/*
 * Comparison operators for search attribute conditions; In and NotIn are treated as multi-value
 * operators.
 */
namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    public enum SearchAttributeConditionOperator
    {
        Equal,
        NotEqual,
        Greater,
        GreaterOrEqual,
        Less,
        LessOrEqual,
        In,
        NotIn,
        IsEmpty
    }
}
