using RibbonLib.Controls.Events;

// Stands in for RibbonLib's RibbonButton (not served): a command bar button.
namespace RibbonLib.Controls;

public class RibbonButton : RibbonCommand
{
    public RibbonButton(Ribbon ribbon, uint commandId) : base(ribbon, commandId, new ToolStripButton())
    {
        Item.Click += (_, _) => OnExecute(new ExecuteEventArgs());
    }
}
