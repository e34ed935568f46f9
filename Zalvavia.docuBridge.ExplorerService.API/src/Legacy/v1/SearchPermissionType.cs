/*
 * Permission kinds for searches, with Default as the zero value.
 */
namespace Zalvavia.docuBridge.ExplorerService.API.Legacy.v1
{
    public enum SearchPermissionType
    {
        Default,
        Private,
        Public,
        System
    }
}
