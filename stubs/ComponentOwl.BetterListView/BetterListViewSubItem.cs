// Stands in for ComponentOwl.BetterListView's sub-item (not served): a cell with name, text, key, tag
// and an image, drawn by BetterListView; its text is mirrored into the WinForms list cell.
namespace ComponentOwl.BetterListView;

public class BetterListViewSubItem
{
    private string _text = "";
    private Image _image;

    public string Name { get; set; } = "";

    public IComparable Key { get; set; }

    public object Tag { get; set; }

    public BetterListViewImageAlignmentHorizontal AlignHorizontalImage { get; set; }

    /// <summary>The row this cell belongs to.</summary>
    public BetterListViewItem Item { get; internal set; }

    public string Text
    {
        get => _text;
        set
        {
            _text = value ?? "";
            Item?.Sync(this);
        }
    }

    public Image Image
    {
        get => _image;
        set
        {
            _image = value;
            Item?.Sync(this);
        }
    }
}
