using System.Collections.ObjectModel;
using System.ComponentModel;

// Stands in for ComponentOwl's BetterListView control (not served): a WinForms ListView in details view
// that keeps BetterListViewItem rows, draws each cell's image before its text, raises the item events
// with BetterListView arguments and sorts by a column when its header is clicked.
namespace ComponentOwl.BetterListView;

public class BetterListView : ListView, ISupportInitialize
{
    public BetterListView()
    {
        View = System.Windows.Forms.View.Details;
        OwnerDraw = true;
        FullRowSelect = true;
        Items = new ItemCollection(this);
        Columns = new ColumnCollection(this);
        base.ItemChecked += (_, e) => ItemChecked?.Invoke(this, new BetterListViewItemCheckedEventArgs((BetterListViewItem)e.Item.Tag));
        base.ItemSelectionChanged += (_, e) => OnSelectionChanged((BetterListViewItem)e.Item.Tag, e.IsSelected);
    }

    public new event BetterListViewItemCheckedEventHandler ItemChecked;

    public new event BetterListViewItemSelectionChangedEventHandler ItemSelectionChanged;

    public new ItemCollection Items { get; }

    public new ColumnCollection Columns { get; }

    /// <summary>A snapshot of the selected rows, so rows may be removed while it is enumerated.</summary>
    public new SelectedItemCollection SelectedItems => new(base.SelectedItems.Cast<ListViewItem>().Select(i => (BetterListViewItem)i.Tag));

    public new BetterListViewCheckBoxes CheckBoxes
    {
        get => base.CheckBoxes ? BetterListViewCheckBoxes.Modern : BetterListViewCheckBoxes.Hide;
        set => base.CheckBoxes = value != BetterListViewCheckBoxes.Hide;
    }

    public new BetterListViewGridLines GridLines
    {
        get => base.GridLines ? BetterListViewGridLines.Horizontal | BetterListViewGridLines.Vertical : BetterListViewGridLines.None;
        set => base.GridLines = value != BetterListViewGridLines.None;
    }

    public BetterListViewHideSelectionMode HideSelectionMode
    {
        get => HideSelection ? BetterListViewHideSelectionMode.Hide : BetterListViewHideSelectionMode.Full;
        set => HideSelection = value == BetterListViewHideSelectionMode.Hide;
    }

    public new BetterListViewHotTracking HotTracking { get; set; }

    public IComparer<BetterListViewItem> ItemComparer { get; set; }

    public void BeginInit()
    {
    }

    public void EndInit()
    {
    }

    private void OnSelectionChanged(BetterListViewItem item, bool isSelected)
    {
        if (isSelected && !item.Selectable)
        {
            item.ViewItem.Selected = false;
            return;
        }
        ItemSelectionChanged?.Invoke(this, new BetterListViewItemSelectionChangedEventArgs(item));
    }

    protected override void OnItemCheck(ItemCheckEventArgs ice)
    {
        if (!((BetterListViewItem)base.Items[ice.Index].Tag).CheckEnabled)
        {
            ice.NewValue = ice.CurrentValue;
        }
        base.OnItemCheck(ice);
    }

    protected override void OnColumnClick(ColumnClickEventArgs e)
    {
        base.OnColumnClick(e);
        if (Columns[e.Column].Style != BetterListViewColumnHeaderStyle.Sortable || ItemComparer == null) return;
        if (ItemComparer is BetterListViewNaturalItemComparer natural)
        {
            natural.Order = natural.Column == e.Column && natural.Order == SortOrder.Ascending ? SortOrder.Descending : SortOrder.Ascending;
            natural.Column = e.Column;
        }
        ListViewItemSorter = Comparer<ListViewItem>.Create((x, y) => ItemComparer.Compare((BetterListViewItem)x.Tag, (BetterListViewItem)y.Tag));
        Sort();
    }

    protected override void OnDrawColumnHeader(DrawListViewColumnHeaderEventArgs e)
    {
        e.DrawDefault = true;
        base.OnDrawColumnHeader(e);
    }

    protected override void OnDrawSubItem(DrawListViewSubItemEventArgs e)
    {
        var item = (BetterListViewItem)e.Item.Tag;
        // The first cell holds the check box, which the list draws itself.
        if (e.ColumnIndex == 0 || e.ColumnIndex >= item.SubItems.Count)
        {
            e.DrawDefault = true;
            return;
        }
        var cell = item.SubItems[e.ColumnIndex];
        e.DrawBackground();
        if (e.Item.Selected)
        {
            e.Graphics.FillRectangle(SystemBrushes.Highlight, e.Bounds);
        }
        var textBounds = e.Bounds;
        if (cell.Image != null)
        {
            var size = Math.Min(16, e.Bounds.Height);
            e.Graphics.DrawImage(cell.Image, e.Bounds.Left + 2, e.Bounds.Top + (e.Bounds.Height - size) / 2, size, size);
            textBounds = Rectangle.FromLTRB(e.Bounds.Left + size + 4, e.Bounds.Top, e.Bounds.Right, e.Bounds.Bottom);
        }
        var color = e.Item.Selected ? SystemColors.HighlightText : ForeColor;
        TextRenderer.DrawText(e.Graphics, cell.Text, Font, textBounds, color, TextFormatFlags.VerticalCenter | TextFormatFlags.EndEllipsis | TextFormatFlags.Left);
    }

    protected override void OnDrawItem(DrawListViewItemEventArgs e)
    {
        if (View != System.Windows.Forms.View.Details) e.DrawDefault = true;
        base.OnDrawItem(e);
    }

    public class ItemCollection : Collection<BetterListViewItem>
    {
        private readonly BetterListView _owner;

        internal ItemCollection(BetterListView owner) => _owner = owner;

        protected override void InsertItem(int index, BetterListViewItem item)
        {
            base.InsertItem(index, item);
            _owner.BaseItems.Insert(index, item.CreateViewItem(_owner.Columns.Count));
        }

        protected override void RemoveItem(int index)
        {
            _owner.BaseItems.Remove(this[index].ViewItem);
            this[index].ViewItem = null;
            base.RemoveItem(index);
        }

        protected override void ClearItems()
        {
            _owner.BaseItems.Clear();
            foreach (var item in this) item.ViewItem = null;
            base.ClearItems();
        }
    }

    public class ColumnCollection : Collection<BetterListViewColumnHeader>
    {
        private readonly BetterListView _owner;

        internal ColumnCollection(BetterListView owner) => _owner = owner;

        protected override void InsertItem(int index, BetterListViewColumnHeader item)
        {
            base.InsertItem(index, item);
            _owner.BaseColumns.Insert(index, item);
        }
    }

    public class SelectedItemCollection : List<BetterListViewItem>
    {
        internal SelectedItemCollection(IEnumerable<BetterListViewItem> items) : base(items)
        {
        }

        /// <summary>Unselects the rows.</summary>
        public new void Clear()
        {
            foreach (var item in this) item.Selected = false;
            base.Clear();
        }
    }

    private ListViewItemCollection BaseItems => base.Items;

    private ColumnHeaderCollection BaseColumns => base.Columns;
}
