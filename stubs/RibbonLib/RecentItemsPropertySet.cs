using RibbonLib.Interop;

// Stands in for RibbonLib's recent item entry (not served).
namespace RibbonLib.Controls;

public class RecentItemsPropertySet : IUISimplePropertySet
{
    public string Label { get; set; }

    public string LabelDescription { get; set; }

    public bool Pinned { get; set; }

    public void GetValue(ref PropertyKey key, out PropVariant value)
    {
        value = new PropVariant(key == RibbonProperties.Label ? Label : key == RibbonProperties.LabelDescription ? LabelDescription : key == RibbonProperties.Pinned ? Pinned : null);
    }
}
