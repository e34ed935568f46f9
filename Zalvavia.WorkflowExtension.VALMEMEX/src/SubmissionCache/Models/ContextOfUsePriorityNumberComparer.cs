/*
 * Treats two contexts of use as equal when Code and PriorityNumber match and each keyword list
 * contains the other's, with duplicates ignored because Except works on sets.
 */
namespace Zalvavia.Workflow.Extension.VALMEMEX.SubmissionCache.Models;

internal class ContextOfUsePriorityNumberComparer : IEqualityComparer<ContextOfUse>
{
    public bool Equals(ContextOfUse cou1, ContextOfUse cou2)
    {
        if (cou1 == null && cou2 == null)
        {
            return true;
        }
        else if (cou1 == null || cou2 == null)
        {
            return false;
        }
        else if (!string.Equals(cou1.Code, cou2.Code) ||
            cou1.PriorityNumber != cou2.PriorityNumber)
        {
            return false;
        }
        else if (cou1.Keywords.Count >= cou2.Keywords.Count)
        {
            return !cou1.Keywords.Except(cou2.Keywords).Any() && !cou2.Keywords.Except(cou1.Keywords).Any();
        }
        else
        {
            return !cou2.Keywords.Except(cou1.Keywords).Any() && !cou1.Keywords.Except(cou2.Keywords).Any();
        }
    }

    public int GetHashCode(ContextOfUse cou)
    {
        // Hashes only Code and PriorityNumber, which equal objects share; both null gives 17*23*23
        // = 8993.
        int hash = 17;
        hash = (hash * 23) + (cou.Code == null ? 0 : cou.Code.GetHashCode());
        return (hash * 23) + (cou.PriorityNumber == null ? 0 : cou.PriorityNumber.GetHashCode());
    }
}
