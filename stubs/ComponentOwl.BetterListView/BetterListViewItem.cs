// Stands in for ComponentOwl.BetterListView's item (not served): a row of cells whose first cell is the
// item itself, backed by a WinForms ListViewItem once it is in a BetterListView.
namespace ComponentOwl.BetterListView;

public class BetterListViewItem
{
    private bool _checked;

    public BetterListViewItem()
    {
        SubItems = new BetterListViewSubItemCollection(this);
        SubItems.Add(new BetterListViewSubItem());
    }

    public IComparable Key { get; set; }

    public BetterListViewSubItemCollection SubItems { get; }

    public BetterListViewCheckBoxAppearance CheckBoxAppearance { get; set; }

    /// <summary>False keeps the user from changing the check box.</summary>
    public bool CheckEnabled { get; set; } = true;

    /// <summary>False keeps the row from being selected.</summary>
    public bool Selectable { get; set; } = true;

    internal ListViewItem ViewItem { get; set; }

    public string Text
    {
        get => SubItems[0].Text;
        set => SubItems[0].Text = value;
    }

    public bool Checked
    {
        get => ViewItem?.Checked ?? _checked;
        set
        {
            _checked = value;
            if (ViewItem != null) ViewItem.Checked = value;
        }
    }

    public CheckState CheckState
    {
        get => Checked ? CheckState.Checked : CheckState.Unchecked;
        set => Checked = value != CheckState.Unchecked;
    }

    public bool Selected
    {
        get => ViewItem?.Selected ?? false;
        set
        {
            if (ViewItem != null) ViewItem.Selected = value && Selectable;
        }
    }

    /// <summary>
    /// Creates the WinForms row that shows this item, with at least <paramref name="columns"/> cells.
    /// </summary>
    internal ListViewItem CreateViewItem(int columns)
    {
        ViewItem = new ListViewItem(Text) { Tag = this, Checked = _checked };
        for (var i = 1; i < Math.Max(columns, SubItems.Count); i++)
        {
            ViewItem.SubItems.Add(i < SubItems.Count ? SubItems[i].Text : "");
        }
        return ViewItem;
    }

    internal void Sync(BetterListViewSubItem subItem)
    {
        var index = SubItems.IndexOf(subItem);
        if (ViewItem == null || index < 0) return;
        while (ViewItem.SubItems.Count <= index) ViewItem.SubItems.Add("");
        ViewItem.SubItems[index].Text = subItem.Text;
        if (ViewItem.ListView is { IsHandleCreated: true } list) list.Invalidate(ViewItem.Bounds);
    }
}
