using RibbonLib.Interop;

// Stands in for RibbonLib's gallery entry (not served).
namespace RibbonLib.Controls;

public class GalleryItemPropertySet
{
    public string Label { get; set; }

    public IUIImage ItemImage { get; set; }
}
