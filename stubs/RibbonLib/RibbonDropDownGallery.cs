using RibbonLib.Controls.Events;
using RibbonLib.Interop;

// Stands in for RibbonLib's drop-down gallery (not served): a drop-down whose entries the form fills
// in ItemsSourceReady (raised each time it opens); picking one sets SelectedItem and raises
// ExecuteEvent. The stand-in shows no preview, so PreviewEvent and CancelPreviewEvent are not raised.
namespace RibbonLib.Controls;

public class RibbonDropDownGallery : RibbonCommand
{
    public RibbonDropDownGallery(Ribbon ribbon, uint commandId) : base(ribbon, commandId, new ToolStripDropDownButton())
    {
        var button = (ToolStripDropDownButton)Item;
        button.DropDownItems.Add("");
        button.DropDownOpening += (_, _) =>
        {
            ItemsSourceReady?.Invoke(this, EventArgs.Empty);
            button.DropDownItems.Clear();
            for (var i = 0; i < ItemsSource.Items.Count; i++)
            {
                var index = (uint)i;
                var entry = (GalleryItemPropertySet)ItemsSource.Items[i];
                button.DropDownItems.Add(entry.Label, entry.ItemImage?.Bitmap, (_, _) =>
                {
                    SelectedItem = index;
                    OnExecute(new ExecuteEventArgs(RibbonProperties.SelectedItem, index));
                });
            }
        };
    }

    public event EventHandler<EventArgs> ItemsSourceReady;

    public event EventHandler<ExecuteEventArgs> PreviewEvent;

    public event EventHandler<ExecuteEventArgs> CancelPreviewEvent;

    public GalleryCollection ItemsSource { get; } = new();

    public uint SelectedItem { get; set; }

    public class GalleryCollection : IUICollection
    {
        internal List<object> Items { get; } = new();

        public void Clear() => Items.Clear();

        public void Add(object item) => Items.Add(item);

        public void GetItem(uint index, out object item) => item = Items[(int)index];
    }
}
