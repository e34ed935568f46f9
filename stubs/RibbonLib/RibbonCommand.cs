using RibbonLib.Controls.Events;

// Stands in for RibbonLib's command base (not served): one command of the ribbon, shown as a ToolStrip
// item that raises ExecuteEvent when clicked.
namespace RibbonLib.Controls;

public abstract class RibbonCommand
{
    protected RibbonCommand(Ribbon ribbon, uint commandId, ToolStripItem item)
    {
        Ribbon = ribbon;
        CommandId = commandId;
        Item = item;
        item.Text = ribbon.GetLabel(commandId);
        ribbon.AddCommand(item);
    }

    public event EventHandler<ExecuteEventArgs> ExecuteEvent;

    public uint CommandId { get; }

    public bool Enabled
    {
        get => Item.Enabled;
        set => Item.Enabled = value;
    }

    protected Ribbon Ribbon { get; }

    protected ToolStripItem Item { get; }

    protected void OnExecute(ExecuteEventArgs e) => ExecuteEvent?.Invoke(this, e);
}
