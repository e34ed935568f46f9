/*
 * Logical operator that combines the conditions of a search condition group.
 */
namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    public enum SearchConditionGroupOperator
    {
        And,
        Or
    }
}
