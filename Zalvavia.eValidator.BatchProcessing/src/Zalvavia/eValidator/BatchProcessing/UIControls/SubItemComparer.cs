using ComponentOwl.BetterListView;

namespace Zalvavia.eValidator.BatchProcessing.UIControls;

/// <summary>
/// Orders a row's cells so that named cells come before the unclaimed "Result" slots, and the slots
/// in their number order; a name is so found before a free slot is claimed for it.
/// </summary>
public class SubItemComparer : IComparer<BetterListViewSubItem>
{
    public int Compare(BetterListViewSubItem x, BetterListViewSubItem y)
    {
        var slot = IsSlot(x).CompareTo(IsSlot(y));
        return slot != 0 ? slot : string.Compare(x?.Name, y?.Name, StringComparison.OrdinalIgnoreCase);
    }

    private static bool IsSlot(BetterListViewSubItem item) => item?.Name?.StartsWith("Result") == true;
}
