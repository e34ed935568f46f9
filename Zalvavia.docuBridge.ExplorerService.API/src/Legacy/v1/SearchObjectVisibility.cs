/*
 * Visibility filter for search objects: visible, invisible, or either.
 */
namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    public enum SearchObjectVisibility
    {
        Visible,
        Invisible,
        Any
    }
}
