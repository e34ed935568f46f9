using RibbonLib.Controls.Events;
using RibbonLib.Interop;

// Stands in for RibbonLib's recent items list (not served): a drop-down of the entries; picking one
// raises ExecuteEvent with the SelectedItem key, the entry's index and the entry as its properties.
namespace RibbonLib.Controls;

public class RibbonRecentItems : RibbonCommand
{
    private IList<RecentItemsPropertySet> _recentItems = new List<RecentItemsPropertySet>();

    public RibbonRecentItems(Ribbon ribbon, uint commandId) : base(ribbon, commandId, new ToolStripDropDownButton())
    {
    }

    public IList<RecentItemsPropertySet> RecentItems
    {
        get => _recentItems;
        set
        {
            _recentItems = value;
            var dropDown = ((ToolStripDropDownButton)Item).DropDownItems;
            dropDown.Clear();
            for (var i = 0; i < value.Count; i++)
            {
                var index = (uint)i;
                var entry = value[i];
                dropDown.Add(entry.Label, null, (_, _) => OnExecute(new ExecuteEventArgs(RibbonProperties.SelectedItem, index, entry)));
            }
        }
    }
}
