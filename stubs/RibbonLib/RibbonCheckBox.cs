using RibbonLib.Controls.Events;

// Stands in for RibbonLib's RibbonCheckBox (not served): a command bar button that toggles.
namespace RibbonLib.Controls;

public class RibbonCheckBox : RibbonCommand
{
    public RibbonCheckBox(Ribbon ribbon, uint commandId) : base(ribbon, commandId, new ToolStripButton { CheckOnClick = true })
    {
        Item.Click += (_, _) => OnExecute(new ExecuteEventArgs());
    }

    public bool BooleanValue
    {
        get => ((ToolStripButton)Item).Checked;
        set => ((ToolStripButton)Item).Checked = value;
    }
}
