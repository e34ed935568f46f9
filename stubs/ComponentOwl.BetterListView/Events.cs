// Stands in for the item events of ComponentOwl.BetterListView (not served).
namespace ComponentOwl.BetterListView;

public class BetterListViewItemCheckedEventArgs : EventArgs
{
    public BetterListViewItemCheckedEventArgs(BetterListViewItem item) => Item = item;

    public BetterListViewItem Item { get; }
}

public class BetterListViewItemSelectionChangedEventArgs : EventArgs
{
    public BetterListViewItemSelectionChangedEventArgs(BetterListViewItem item) => Item = item;

    public BetterListViewItem Item { get; }
}

public delegate void BetterListViewItemCheckedEventHandler(object sender, BetterListViewItemCheckedEventArgs eventArgs);

public delegate void BetterListViewItemSelectionChangedEventHandler(object sender, BetterListViewItemSelectionChangedEventArgs eventArgs);
