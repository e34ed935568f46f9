using System.Collections.ObjectModel;

// Stands in for ComponentOwl.BetterListView's sub-item collection (not served): cells by index or by
// name (ignoring case, as WinForms list keys do).
namespace ComponentOwl.BetterListView;

public class BetterListViewSubItemCollection : Collection<BetterListViewSubItem>
{
    private readonly BetterListViewItem _owner;

    internal BetterListViewSubItemCollection(BetterListViewItem owner) => _owner = owner;

    public BetterListViewSubItem this[string name] => this.FirstOrDefault(s => string.Equals(s.Name, name, StringComparison.OrdinalIgnoreCase));

    protected override void InsertItem(int index, BetterListViewSubItem item)
    {
        item.Item = _owner;
        base.InsertItem(index, item);
        _owner.Sync(item);
    }
}
