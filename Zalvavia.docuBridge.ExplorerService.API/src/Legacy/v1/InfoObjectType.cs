/*
 * Kinds of info object; values run from zero in declaration order.
 */
namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    public enum InfoObjectType
    {
        SimpleObject = 0,
        Folder,
        Search,
    }
}
