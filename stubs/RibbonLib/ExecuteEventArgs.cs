using RibbonLib.Interop;

// Stands in for RibbonLib's command event arguments (not served).
namespace RibbonLib.Controls.Events;

public class ExecuteEventArgs : EventArgs
{
    public ExecuteEventArgs(PropertyKey? key = null, object currentValue = null, IUISimplePropertySet commandExecutionProperties = null)
    {
        Key = key == null ? null : new PropertyKeyRef(key.Value);
        CurrentValue = new PropVariantRef(new PropVariant(currentValue));
        CommandExecutionProperties = commandExecutionProperties;
    }

    public PropertyKeyRef Key { get; }

    public PropVariantRef CurrentValue { get; }

    public IUISimplePropertySet CommandExecutionProperties { get; }
}
