using ComponentOwl.BetterListView;

namespace Zalvavia.eValidator.BatchProcessing.UIControls;

/// <summary>
/// The batch list: raises LinkClicked, with the clicked LinkSubItem as sender, when a link cell is
/// clicked.
/// </summary>
public class ListViewJWD : BetterListView
{
    public event EventHandler LinkClicked;

    protected override void OnMouseClick(MouseEventArgs e)
    {
        base.OnMouseClick(e);
        var hit = HitTest(e.Location);
        if (hit.Item?.Tag is not BetterListViewItem item || hit.SubItem == null)
        {
            return;
        }

        var index = hit.Item.SubItems.IndexOf(hit.SubItem);
        if (index >= 0 && index < item.SubItems.Count && item.SubItems[index] is LinkSubItem link)
        {
            LinkClicked?.Invoke(link, EventArgs.Empty);
        }
    }
}
