// Stands in for ComponentOwl.BetterListView's column header (not served): a WinForms ColumnHeader with
// the minimum width, auto-resize and sorting options that Batch Processing sets.
namespace ComponentOwl.BetterListView;

public class BetterListViewColumnHeader : ColumnHeader
{
    public int MinimumWidth { get; set; }

    public BetterListViewSortMethod SortMethod { get; set; }

    public BetterListViewColumnHeaderStyle Style { get; set; }

    public void AutoResize(BetterListViewColumnHeaderAutoResizeStyle style)
    {
        AutoResize(style == BetterListViewColumnHeaderAutoResizeStyle.HeaderSize ? ColumnHeaderAutoResizeStyle.HeaderSize : ColumnHeaderAutoResizeStyle.ColumnContent);
        Width = Math.Max(Width, MinimumWidth);
    }
}
