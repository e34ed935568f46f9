using System.Text.RegularExpressions;

// Stands in for ComponentOwl.BetterListView's natural item comparer (not served): compares the rows'
// cells in one column so that embedded numbers compare by value ("2" before "10").
namespace ComponentOwl.BetterListView;

public class BetterListViewNaturalItemComparer : IComparer<BetterListViewItem>
{
    public int Column { get; set; }

    public SortOrder Order { get; set; } = SortOrder.Ascending;

    public int Compare(BetterListViewItem x, BetterListViewItem y)
    {
        var a = Regex.Split(Cell(x), "([0-9]+)");
        var b = Regex.Split(Cell(y), "([0-9]+)");
        var result = 0;
        for (var i = 0; i < Math.Min(a.Length, b.Length) && result == 0; i++)
        {
            result = long.TryParse(a[i], out var na) && long.TryParse(b[i], out var nb)
                ? na.CompareTo(nb)
                : string.Compare(a[i], b[i], StringComparison.CurrentCultureIgnoreCase);
        }
        if (result == 0) result = a.Length.CompareTo(b.Length);
        return Order == SortOrder.Descending ? -result : result;
    }

    private string Cell(BetterListViewItem item) => Column < item.SubItems.Count ? item.SubItems[Column].Text : "";
}
