// Stands in for RibbonLib.Interop (the Windows Ribbon COM types; not served): the property keys,
// values, property sets, collections and images that Batch Processing's main form passes around.
namespace RibbonLib.Interop;

public readonly record struct PropertyKey(int Id);

public struct PropVariant
{
    public PropVariant(object value) => Value = value;

    public object Value { get; }
}

public interface IUISimplePropertySet
{
    void GetValue(ref PropertyKey key, out PropVariant value);
}

public interface IUICollection
{
    void Clear();

    void Add(object item);

    void GetItem(uint index, out object item);
}

public interface IUIImage
{
    Bitmap Bitmap { get; }
}

public static class RibbonProperties
{
    // Fields, not properties: callers pass them by reference.
    public static PropertyKey Label = new(1);
    public static PropertyKey LabelDescription = new(2);
    public static PropertyKey Pinned = new(3);
    public static PropertyKey RecentItems = new(4);
    public static PropertyKey SelectedItem = new(5);
}

public class PropertyKeyRef
{
    public PropertyKeyRef(PropertyKey key) => PropertyKey = key;

    public PropertyKey PropertyKey { get; }
}

public class PropVariantRef
{
    public PropVariantRef(PropVariant value) => PropVariant = value;

    public PropVariant PropVariant { get; }
}
