// Stands in for RibbonLib's RibbonTab (not served). The command bar has no tabs: all commands stand
// in one row, so a tab only keeps its command id.
namespace RibbonLib.Controls;

public class RibbonTab
{
    public RibbonTab(Ribbon ribbon, uint commandId) => CommandId = commandId;

    public uint CommandId { get; }
}
